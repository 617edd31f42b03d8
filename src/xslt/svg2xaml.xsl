<?xml version="1.0" encoding="utf-8"?>
<!--
  svg2xaml.xsl: the stylesheet of ConvertSvg. It turns one SVG file into one XAML drawing, a Canvas
  holding a Path, Rectangle, Ellipse, Line, Polyline or Polygon per SVG shape. Elements are matched by
  local-name(), so an SVG cut out of an HTML page without its xmlns converts too; anything not listed
  here (title, defs, text, ...) is left out.
-->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
                xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
  <xsl:output method="xml" omit-xml-declaration="yes" indent="yes"/>

  <xsl:template match="/">
    <xsl:apply-templates select="*[local-name()='svg']"/>
  </xsl:template>

  <xsl:template match="*[local-name()='svg' or local-name()='g']">
    <Canvas><xsl:apply-templates select="@*"/><xsl:apply-templates select="*"/></Canvas>
  </xsl:template>
  <xsl:template match="*[local-name()='path']"><Path><xsl:apply-templates select="@*"/></Path></xsl:template>
  <xsl:template match="*[local-name()='rect']"><Rectangle><xsl:apply-templates select="@*"/></Rectangle></xsl:template>
  <xsl:template match="*[local-name()='line']"><Line><xsl:apply-templates select="@*"/></Line></xsl:template>
  <xsl:template match="*[local-name()='polyline']"><Polyline><xsl:apply-templates select="@*"/></Polyline></xsl:template>
  <xsl:template match="*[local-name()='polygon']"><Polygon><xsl:apply-templates select="@*"/></Polygon></xsl:template>
  <!-- A circle is an ellipse whose two radii are r; both are placed by their bounding box. -->
  <xsl:template match="*[local-name()='circle' or local-name()='ellipse']">
    <xsl:variable name="rx" select="sum(@r|@rx)"/>
    <xsl:variable name="ry" select="sum(@r|@ry)"/>
    <Ellipse Canvas.Left="{sum(@cx) - $rx}" Canvas.Top="{sum(@cy) - $ry}" Width="{2 * $rx}" Height="{2 * $ry}">
      <xsl:apply-templates select="@fill|@stroke|@stroke-width"/>
    </Ellipse>
  </xsl:template>
  <xsl:template match="*"/>

  <xsl:template match="@width"><xsl:attribute name="Width"><xsl:value-of select="."/></xsl:attribute></xsl:template>
  <xsl:template match="@height"><xsl:attribute name="Height"><xsl:value-of select="."/></xsl:attribute></xsl:template>
  <xsl:template match="@fill"><xsl:attribute name="Fill"><xsl:value-of select="."/></xsl:attribute></xsl:template>
  <xsl:template match="@stroke"><xsl:attribute name="Stroke"><xsl:value-of select="."/></xsl:attribute></xsl:template>
  <xsl:template match="@stroke-width"><xsl:attribute name="StrokeThickness"><xsl:value-of select="."/></xsl:attribute></xsl:template>
  <xsl:template match="@d"><xsl:attribute name="Data"><xsl:value-of select="."/></xsl:attribute></xsl:template>
  <xsl:template match="@points"><xsl:attribute name="Points"><xsl:value-of select="."/></xsl:attribute></xsl:template>
  <xsl:template match="*[local-name()='rect']/@x"><xsl:attribute name="Canvas.Left"><xsl:value-of select="."/></xsl:attribute></xsl:template>
  <xsl:template match="*[local-name()='rect']/@y"><xsl:attribute name="Canvas.Top"><xsl:value-of select="."/></xsl:attribute></xsl:template>
  <xsl:template match="@x1"><xsl:attribute name="X1"><xsl:value-of select="."/></xsl:attribute></xsl:template>
  <xsl:template match="@y1"><xsl:attribute name="Y1"><xsl:value-of select="."/></xsl:attribute></xsl:template>
  <xsl:template match="@x2"><xsl:attribute name="X2"><xsl:value-of select="."/></xsl:attribute></xsl:template>
  <xsl:template match="@y2"><xsl:attribute name="Y2"><xsl:value-of select="."/></xsl:attribute></xsl:template>
  <xsl:template match="@*"/>
</xsl:stylesheet>
