using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MetroLightKit.ConvertSvg.Tests
{
    /// <summary>
    /// Helpers to drive the form as a user would, from the test thread.
    /// </summary>
    internal static class Ui
    {
        internal static T Find<T>(Control form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// Calls a private member of the form, e.g. a handler wired by the designer code.
        /// </summary>
        internal static object Call(object target, Type type, string method, params object[] args)
        {
            return type.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
        }

        /// <summary>
        /// Pumps the message loop, so worker progress and watcher events reach the form.
        /// </summary>
        internal static void WaitFor(Func<bool> done)
        {
            var end = DateTime.Now.AddSeconds(20);
            while (!done())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Acts on the open form that fits once the message loop of Application.Run or of a modal
        /// dialog runs.
        /// </summary>
        internal static void WhenOpen(Func<Form, bool> which, Action<Form> act)
        {
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                timer.Dispose();
                act(Application.OpenForms.Cast<Form>().Single(which));
            };
            timer.Start();
        }

        internal static string NewDirectory()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        }

        /// <summary>
        /// Removes the history files of the working directory, where the form reads them.
        /// </summary>
        internal static void ClearHistory()
        {
            foreach (var file in Directory.GetFiles(".", "_*.txt"))
            {
                File.Delete(file);
            }
        }
    }

    /// <summary>
    /// Serves HTML pages on 127.0.0.1; Gate holds every answer until it is set.
    /// </summary>
    internal sealed class Pages : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly List<string> _requested = new List<string>();
        internal readonly ManualResetEventSlim Gate = new ManualResetEventSlim(true);
        internal string Root { get; private set; }

        internal Pages(IDictionary<string, string> pages)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Root = string.Format("http://127.0.0.1:{0}/", ((IPEndPoint)probe.LocalEndpoint).Port);
            probe.Stop();
            _listener.Prefixes.Add(Root);
            _listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = _listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    string page = context.Request.Url.AbsolutePath.TrimStart('/');
                    lock (_requested)
                    {
                        _requested.Add(page);
                    }
                    Gate.Wait(TimeSpan.FromSeconds(20));
                    string html;
                    context.Response.StatusCode = pages.TryGetValue(page, out html) ? 200 : 404;
                    byte[] body = Encoding.UTF8.GetBytes(html ?? "");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        internal string[] Requested
        {
            get
            {
                lock (_requested)
                {
                    return _requested.ToArray();
                }
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
