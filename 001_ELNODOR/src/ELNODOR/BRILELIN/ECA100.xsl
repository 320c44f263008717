<?xml version="1.0" encoding="utf-8"?>
<!-- View of a saved ECA100 recording: the engine description and each cycle's speed, IMEP
     and indicated power. Save As copies it beside each recording, whose second line names it. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" />
  <xsl:template match="/ECA100">
    <html>
      <head>
        <title>Engine Cycle Analyser (ECA100) - <xsl:value-of select="Params/Description" /></title>
      </head>
      <body>
        <h2>Engine Cycle Analyser (ECA100)</h2>
        <table border="1" cellpadding="3">
          <tr><th align="left">Engine</th><td><xsl:value-of select="Params/Description" /></td></tr>
          <tr><th align="left">Engine type</th><td><xsl:value-of select="Params/EngType" /></td></tr>
          <tr><th align="left">Crank arm radius (mm)</th><td><xsl:value-of select="Params/CrankArmRadius" /></td></tr>
          <tr><th align="left">Con rod length (mm)</th><td><xsl:value-of select="Params/ConRodLength" /></td></tr>
          <tr><th align="left">Bore (mm)</th><td><xsl:value-of select="Params/EngineBore" /></td></tr>
          <tr><th align="left">Compression ratio</th><td><xsl:value-of select="Params/CompressionRatio" /></td></tr>
          <tr><th align="left">Peak cylinder pressure (bar)</th><td><xsl:value-of select="Params/PeakCylinderPressure" /></td></tr>
          <tr><th align="left">Sensitivity</th><td><xsl:value-of select="Params/Sensitivity" /></td></tr>
        </table>
        <h3>Engine cycles</h3>
        <table border="1" cellpadding="3">
          <tr><th>Cycle</th><th>Engine speed (rev/min)</th><th>IMEP (bar)</th><th>Indicated power (kW)</th></tr>
          <xsl:for-each select="Data/Cycles/Cycle">
            <tr>
              <td align="center"><xsl:value-of select="position()" /></td>
              <td align="right"><xsl:value-of select="format-number(CycleParameters/Speed, '0')" /></td>
              <td align="right"><xsl:value-of select="format-number(CycleParameters/IMEP, '0.00')" /></td>
              <td align="right"><xsl:value-of select="format-number(CycleParameters/IndicatedPower, '0.00')" /></td>
            </tr>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
