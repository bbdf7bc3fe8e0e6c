<?xml version="1.0" encoding="utf-8"?>
<!-- The entries grid's JSON: $records = the records root (attribute totalRecords, one uformrecord per entry),
     $form = the form; per entry 5 leading columns (id, state, created, ip, page) then one per field of the form
     in page/fieldset/field order. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="text" encoding="utf-8" />
  <xsl:param name="records" />
  <xsl:param name="form" />

  <xsl:template match="/">
    <xsl:variable name="total" select="number(concat('0', $records/@totalRecords))" />
    <xsl:text>{"sEcho": 1, "iTotalRecords": </xsl:text><xsl:value-of select="$total" />
    <xsl:text>, "iTotalDisplayRecords": </xsl:text><xsl:value-of select="$total" />
    <xsl:text>, "aaData": [</xsl:text>
    <xsl:for-each select="$records/uformrecord">
      <xsl:variable name="record" select="." />
      <xsl:if test="position() &gt; 1">,</xsl:if>
      <xsl:text>[</xsl:text>
      <xsl:call-template name="string"><xsl:with-param name="text" select="@id" /></xsl:call-template>,
      <xsl:call-template name="string"><xsl:with-param name="text" select="@state" /></xsl:call-template>,
      <xsl:call-template name="string"><xsl:with-param name="text" select="@created" /></xsl:call-template>,
      <xsl:call-template name="string"><xsl:with-param name="text" select="@ip" /></xsl:call-template>,
      <xsl:call-template name="string"><xsl:with-param name="text" select="@pageid" /></xsl:call-template>
      <xsl:for-each select="$form/page/fieldset/field">
        <xsl:variable name="id" select="@id" />
        <xsl:text>,</xsl:text>
        <xsl:call-template name="string">
          <xsl:with-param name="text">
            <xsl:for-each select="$record/fields/field[@id = $id]/values/value">
              <xsl:if test="position() &gt; 1">, </xsl:if>
              <xsl:value-of select="." />
            </xsl:for-each>
          </xsl:with-param>
        </xsl:call-template>
      </xsl:for-each>
      <xsl:text>]</xsl:text>
    </xsl:for-each>
    <xsl:text>]}</xsl:text>
  </xsl:template>

  <!-- A JSON string: quotes, backslashes and line breaks escaped. -->
  <xsl:template name="string">
    <xsl:param name="text" />
    <xsl:text>"</xsl:text>
    <xsl:call-template name="escape"><xsl:with-param name="text" select="string($text)" /></xsl:call-template>
    <xsl:text>"</xsl:text>
  </xsl:template>

  <xsl:template name="escape">
    <xsl:param name="text" />
    <xsl:variable name="c" select="substring($text, 1, 1)" />
    <xsl:if test="$text != ''">
      <xsl:choose>
        <xsl:when test="$c = '&quot;'">\"</xsl:when>
        <xsl:when test="$c = '\'">\\</xsl:when>
        <xsl:when test="$c = '&#10;'">\n</xsl:when>
        <xsl:when test="$c = '&#13;'"></xsl:when>
        <xsl:when test="$c = '&#9;'">\t</xsl:when>
        <xsl:when test="$c = '&lt;'">\u003c</xsl:when>
        <xsl:when test="$c = '&gt;'">\u003e</xsl:when>
        <xsl:otherwise><xsl:value-of select="$c" /></xsl:otherwise>
      </xsl:choose>
      <xsl:call-template name="escape"><xsl:with-param name="text" select="substring($text, 2)" /></xsl:call-template>
    </xsl:if>
  </xsl:template>
</xsl:stylesheet>
