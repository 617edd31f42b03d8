using System;

namespace MetroLightKit.ConvertSvg
{

    /// <summary>
    /// Carries one progress or status message; Percent is null when a message has no progress.
    /// </summary>
    public class MessageWorkerArgs : EventArgs
    {
        #region Property

        /// <summary>
        /// Gets or sets the type of message.
        /// </summary>
        /// <value>The type of message.</value>
        public TypeMessage Type { get; set; }

        /// <summary>
        /// The message
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the percent.
        /// </summary>
        /// <value>The percent.</value>
        public int? Percent { get; set; }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageWorkerArgs"/> class.
        /// </summary>
        public MessageWorkerArgs()
        {
            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageWorkerArgs"/> class.
        /// </summary>
        /// <param name="type">The type of message.</param>
        /// <param name="format">The message format.</param>
        /// <param name="parametres">The format parameters.</param>
        public MessageWorkerArgs(TypeMessage type, string format, params object[] parametres)
        {
            Type = type;
            // Formatting happens here, so braces in a plain message must be doubled or this
            // throws.
            Message = string.Format(format, parametres);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageWorkerArgs"/> class.
        /// </summary>
        /// <param name="type">The type of message.</param>
        /// <param name="percent">The percent.</param>
        /// <param name="format">The message format.</param>
        /// <param name="parametres">The format parameters.</param>
        public MessageWorkerArgs(TypeMessage type, int? percent, string format, params object[] parametres)
        {
            Type = type;
            Message = string.Format(format, parametres);
            // keep the percent between 1 and 99 when out of bounds
            if (percent <1 && percent.HasValue)
            {
                // Zero and negative values report 1, so a started item never shows empty progress.
                Percent = 1;
                return;
            }
            if (percent > 100 && percent.HasValue)
            {
                // Exactly 100 passes through unchanged; only values above it are held at 99.
                Percent = 99;
                return;
            }
            Percent = percent;
        }
    }
}
