/*
 * Converts HTML-like markup into a flat list of TextFragment objects held by a TortavioText. The
 * constructor cuts the input down to its body element and rewrites it into well-formed XML: xmp
 * contents become CDATA, named entities become numeric references, stray ampersands and less-than
 * signs are escaped, and img and br tags are self-closed. It then wraps the result in a synthetic
 * root element and loads it into the XmlDocument this class extends. ToTextFragments, called
 * afterwards, walks the tree recursively; each element gets a fragment built from its parent's,
 * adjusted by tag and attributes, while text is split at the word-wrap delimiters into one
 * fragment per word or delimiter. Load and translation failures are caught and recorded in Errors
 * rather than thrown.
 */
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Drawing;
using System.Reflection;
using System.Globalization;

namespace Pribetra.Win
{
	/// <summary>
	/// Performs the initial text parse from XHTML into XML.Document. This Document creates
	/// the sub-elements and attributes that are tokenized and passed into TextFragments that can
	/// be rendered individually.
	/// </summary>
	internal sealed class WRSXmlParser: XmlDocument
	{
		/// <summary>
		/// Nothing is loaded here and no TortavioText is attached, so DocumentElement stays null
		/// and ToTextFragments has nothing to walk.
		/// </summary>
		public WRSXmlParser()
		{
		}

		/// <summary>
		/// Order matters: TrimBody runs first so only the body part is rewritten, and PreParse must
		/// finish before the reader sees the text. Any exception, including an XmlException from
		/// Load when the rewritten markup is still not well-formed, is logged and leaves the
		/// document empty.
		/// </summary>
		internal WRSXmlParser( string xmlText, TortavioText tortavioText, HTMLLabel ctrl )
		{
			try
			{
				this.htmlLabelCtrl = ctrl;
				this._text =  tortavioText;
				// The delimiters are read once here and used by WrapNodeText to split every text
				// node.
				this.delimiterCharacters = tortavioText.WordWrapDelimiters;
				// A null input comes back as an empty string, so the reader then gets an empty
				// root element.
				xmlText = TrimBody( xmlText );
				xmlText = PreParse( xmlText );
				// The synthetic root is needed because fragment markup may have several top-level
				// elements or bare text, which XML forbids. The recursive translator recognizes
				// top-level nodes by this root name. xml:space="preserve" together with
				// WhitespaceHandling.All keeps whitespace-only runs as significant-whitespace
				// nodes, so the spaces between tags survive.
				reader =  new XmlTextReader( new StringReader( "<" + rootStr + " xml:space=\"preserve\">" + xmlText + "</" + rootStr + ">" ) );
				reader.WhitespaceHandling = WhitespaceHandling.All;
				this.Load( reader );
			}
			catch ( Exception e )
			{
				errors.Add( "Error creating DOM. " + e.Message );
			}
		}

		/// <summary>
		/// Only the exact spellings "&lt;xmp&gt;" and "&lt;XMP&gt;" (and their closing tags) are
		/// recognized; a mixed-case tag such as "&lt;Xmp&gt;" goes through ReplaceIllegalStuff like
		/// ordinary text. Each opening tag needs a matching closing tag after it.
		/// </summary>
		private static string PreParse( string xmlText )
		{
			// lowercase xmp tags
			xmlText = xmlText.Replace( "<XMP>", "<xmp>" );
			xmlText = xmlText.Replace( "</XMP>", "</xmp>" );

			// Wrap the innerText of xmp tags into CDATA loops -- thereby preserving it, unchanged
			int xmp_index = xmlText.IndexOf( "<xmp>" );
			// With no xmp section, the whole text gets the entity and tag rewriting in one pass.
			if ( xmp_index < 0 )
			{
				xmlText = ReplaceIllegalStuff( xmlText );
			}
			else
			{
				// startIndex marks where the not-yet-copied text in xmlText begins, and newXMLText
				// accumulates the output piece by piece.
				int startIndex = 0;
				string newXMLText = "";
				string somexmlText;
				while ( xmp_index >= 0 )
				{
					// This is the ordinary text between the previous CDATA section, or the start,
					// and the current xmp tag; only this part is escaped.
					somexmlText = xmlText.Substring( startIndex, xmp_index - startIndex );
					newXMLText += ReplaceIllegalStuff( somexmlText );

					// Wrap the innrText in a CDATA loop
					xmlText = xmlText.Remove( xmp_index, "<xmp>".Length );
					// The tags are swapped in place inside xmlText, so the CDATA content itself is
					// never touched by ReplaceIllegalStuff.
					xmlText = xmlText.Insert( xmp_index, "<![CDATA[" );
					// Searching from the opening position finds the closing tag that pairs with
					// this opening tag.
					int close_xmp_index = xmlText.IndexOf( "</xmp>", xmp_index );
					xmlText = xmlText.Remove( close_xmp_index, "</xmp>".Length );
					xmlText = xmlText.Insert( close_xmp_index, "]]>" );
					// Example: for "a<xmp>x<y</xmp>b", xmp_index is 1 and the closing tag ends up
					// at 13 after the swap. The substring from 1 with length 13-1+3=15 is
					// "<![CDATA[x<y]]>", and startIndex becomes 16, which is where "b" starts.
					newXMLText += xmlText.Substring( xmp_index, ( close_xmp_index - xmp_index + "]]>".Length ) );
					// Searching from the beginning again is correct, because every xmp tag already
					// handled has been replaced by CDATA markers.
					xmp_index = xmlText.IndexOf( "<xmp>" );
					startIndex = close_xmp_index + "]]>".Length;
				}
				// Any text after the last CDATA section still needs escaping. When the input ends
				// with the closing tag, newXMLText is already the full result.
				if ( startIndex < xmlText.Length )
				{
					somexmlText = xmlText.Substring( startIndex, xmlText.Length - startIndex );
					xmlText = newXMLText + ReplaceIllegalStuff( somexmlText );
				}
				else
					xmlText = newXMLText;
			}
			
			return xmlText;
		}

		/// <summary>
		/// Perform some serious replacement of text to make the text XML-compatible. Much
		/// work on replacing &amp;, =, and &lt;
		/// </summary>
		/// <param name="xmlText"></param>
		/// <returns></returns>
		private static string ReplaceIllegalStuff( string xmlText )
		{
			// lowercase common entity tags
			xmlText = xmlText.Replace( "<IMG", "<img" );
			// The img and br tags are lower-cased and self-closed first, so that the less-than
			// pass at the end sees them as real tags with a matching '>'.
			xmlText = xmlText.Replace( "</IMG", "</img" );
			xmlText = EnsureTagClosed( xmlText, "img" );
			// Tabs become single spaces.
			xmlText = xmlText.Replace( "\t", " " );
			// A Windows line break "\r\n" is removed entirely, so "a\r\nb" becomes "ab". A lone
			// "\n" or "\r" becomes a break element instead.
			xmlText = xmlText.Replace( "\r\n", "" );
			xmlText = xmlText.Replace( "\n", "<br />" );
			xmlText = xmlText.Replace( "\r", "<br />" );
			// Only the exact forms "<BR>" and "<br>" are rewritten here. A br with attributes,
			// such as "<br clear=all>", is self-closed by the EnsureTagClosed call that follows.
			xmlText = xmlText.Replace( "<BR>", "<br />" );
			xmlText = xmlText.Replace( "<br>", "<br />" );
			xmlText = EnsureTagClosed( xmlText, "br" );
			// A soft hyphen becomes an empty shy element; the translator turns it into a
			// SoftHyphen flag on the fragment before it.
			xmlText = xmlText.Replace( "&shy;", "<shy/>" );
			xmlText = xmlText.Replace( "&SHY;", "<shy/>" );
			// XmlDocument knows only the five predefined XML entities and numeric references, so
			// named HTML entities must be turned into numeric form before Load. The table runs
			// only if both '&' and ';' appear somewhere in the text.
			if ( ( xmlText.IndexOf( '&' ) != -1 ) && ( xmlText.IndexOf( ';' ) != -1 ) )
			{
				// Each prefix test only skips work: a group runs when its two-character prefix
				// appears anywhere in the text. Because Replace is case-sensitive, the lower-case
				// and upper-case groups are separate.
				if ( xmlText.IndexOf( "&a" ) != -1 ) 
				{
					// "&amp;" becomes "&#38;" so that the stand-alone ampersand pass below leaves
					// it alone.
					xmlText = xmlText.Replace( "&amp;", "&#38;" );
					xmlText = xmlText.Replace( "&agrave;", "&#224;" );
					xmlText = xmlText.Replace( "&aacute;", "&#225;" );
					xmlText = xmlText.Replace( "&acirc;", "&#226;" );
					xmlText = xmlText.Replace( "&atilde;", "&#227;" );
					xmlText = xmlText.Replace( "&auml;", "&#228;" );
					xmlText = xmlText.Replace( "&aring;", "&#229;" );
					xmlText = xmlText.Replace( "&aelig;", "&#230;" );
					xmlText = xmlText.Replace( "&acute;", "&#180;" );
					xmlText = xmlText.Replace( "&ap;", "&#8773;" );
					// "&ap;" is replaced before "&apos;", but since the match needs the semicolon
					// straight after "&ap", "&apos;" is not affected.
					xmlText = xmlText.Replace( "&apos;", "&#39;" );
				}
				// Upper-case names are distinct entities from their lower-case forms and have
				// their own group.
				if ( xmlText.IndexOf( "&A" ) != -1 ) 
				{
					xmlText = xmlText.Replace( "&Agrave;", "&#192;" );
					xmlText = xmlText.Replace( "&Aacute;", "&#193;" );
					xmlText = xmlText.Replace( "&Acirc;", "&#194;" );
					xmlText = xmlText.Replace( "&Atilde;", "&#195;" );
					xmlText = xmlText.Replace( "&Auml;", "&#196;" );
					xmlText = xmlText.Replace( "&Aring;", "&#197;" );
					xmlText = xmlText.Replace( "&AElig;", "&#198;" );
				}
				if ( xmlText.IndexOf( "&e" ) != -1 ) 
				{
					xmlText = xmlText.Replace( "&eth;", "&#240;" );
					xmlText = xmlText.Replace( "&egrave;", "&#232;" );
					xmlText = xmlText.Replace( "&eacute;", "&#233;" );
					xmlText = xmlText.Replace( "&ecirc;", "&#234;" );
					xmlText = xmlText.Replace( "&euml;", "&#235;" );
				}
				if ( xmlText.IndexOf( "&E" ) != -1 ) 
				{
					xmlText = xmlText.Replace( "&ETH;", "&#208;" );
					xmlText = xmlText.Replace( "&Egrave;", "&#200;" );
					xmlText = xmlText.Replace( "&Eacute;", "&#201;" );
					xmlText = xmlText.Replace( "&Ecirc;", "&#202;" );
					xmlText = xmlText.Replace( "&Euml;", "&#203;" );	
				}
				if ( xmlText.IndexOf( "&i" ) != -1 )
				{
					xmlText = xmlText.Replace( "&igrave;", "&#236;" );
					xmlText = xmlText.Replace( "&iacute;", "&#237;" );
					xmlText = xmlText.Replace( "&icirc;", "&#238;" );
					xmlText = xmlText.Replace( "&iuml;", "&#239;" );
					xmlText = xmlText.Replace( "&iexcl;", "&#161;" );
					xmlText = xmlText.Replace( "&iquest;", "&#191;" );
					xmlText = xmlText.Replace( "&inodot;", "&#305;" );
					xmlText = xmlText.Replace( "&infin;", "&#8734;" );
					xmlText = xmlText.Replace( "&int;", "&#8747;" );
				}
				if ( xmlText.IndexOf( "&I" ) != -1 )
				{
					xmlText = xmlText.Replace( "&Igrave;", "&#204;" );
					xmlText = xmlText.Replace( "&Iacute;", "&#205;" );
					xmlText = xmlText.Replace( "&Icirc;", "&#206;" );
					xmlText = xmlText.Replace( "&Iuml;", "&#207;" );
				}
				if ( xmlText.IndexOf( "&o" ) != -1 ) 
				{
					xmlText = xmlText.Replace( "&ograve;", "&#242;" );
					xmlText = xmlText.Replace( "&oacute;", "&#243;" );
					xmlText = xmlText.Replace( "&ocirc;", "&#244;" );
					xmlText = xmlText.Replace( "&otilde;", "&#245;" );
					xmlText = xmlText.Replace( "&ouml;", "&#246;" );
					xmlText = xmlText.Replace( "&oslash;", "&#248;" );
					xmlText = xmlText.Replace( "&ordf;", "&#170;" );
					xmlText = xmlText.Replace( "&ordm;", "&#186;" );
					xmlText = xmlText.Replace( "&oelig;", "&#339;" );
					xmlText = xmlText.Replace( "&ogon;", "&#731;" );
				}
				if ( xmlText.IndexOf( "&O" ) != -1 ) 
				{
					xmlText = xmlText.Replace( "&Ograve;", "&#210;" );
					xmlText = xmlText.Replace( "&Oacute;", "&#211;" );
					xmlText = xmlText.Replace( "&Ocirc;", "&#212;" );
					xmlText = xmlText.Replace( "&Otilde;", "&#213;" );
					xmlText = xmlText.Replace( "&Ouml;", "&#214;" );
					xmlText = xmlText.Replace( "&Oslash;", "&#216;" );
					xmlText = xmlText.Replace( "&Omega;", "&#937;" );
					xmlText = xmlText.Replace( "&OElig;", "&#338;" );
				}
				if ( xmlText.IndexOf( "&c" ) != -1 ) 
				{
					xmlText = xmlText.Replace( "&ccedil;", "&#231;" );
					xmlText = xmlText.Replace( "&cedil;", "&#184;" );
					xmlText = xmlText.Replace( "&copy;", "&#169;" );
					xmlText = xmlText.Replace( "&curren;", "&#164;" );
					xmlText = xmlText.Replace( "&cent;", "&#162;" );
					xmlText = xmlText.Replace( "&circ;", "&#710;" );
					xmlText = xmlText.Replace( "&caron;", "&#711;" );
				}
				if ( xmlText.IndexOf( "&C" ) != -1 ) 
				{
					xmlText = xmlText.Replace( "&Ccedil;", "&#199;" );
				}
				if ( xmlText.IndexOf( "&u" ) != -1 ) 
				{
					xmlText = xmlText.Replace( "&ugrave;", "&#249;" );
					xmlText = xmlText.Replace( "&uacute;", "&#250;" );
					xmlText = xmlText.Replace( "&ucirc;", "&#251;" );
					xmlText = xmlText.Replace( "&uuml;", "&#252;" );
					xmlText = xmlText.Replace( "&uml;", "&#168;" );
				}
				if ( xmlText.IndexOf( "&U" ) != -1 ) 
				{
					xmlText = xmlText.Replace( "&Ugrave;", "&#217;" );
					xmlText = xmlText.Replace( "&Uacute;", "&#218;" );
					xmlText = xmlText.Replace( "&Ucirc;", "&#219;" );
					xmlText = xmlText.Replace( "&Uuml;", "&#220;" );
				}
				if ( xmlText.IndexOf( "&l" ) != -1 ) 
				{
					// "&lt;" must become a numeric reference here; otherwise the less-than pass
					// below would still see a plain '&' and escape it a second time.
					xmlText = xmlText.Replace( "&lt;", "&#60;" );
					xmlText = xmlText.Replace( "&laquo;", "&#171;" );
					xmlText = xmlText.Replace( "&lsquo;", "&#8216;" );
					xmlText = xmlText.Replace( "&lsquor;", "&#8218;" );
					xmlText = xmlText.Replace( "&ldquo;", "&#8220;" );
					xmlText = xmlText.Replace( "&ldquor;", "&#8222;" );
					xmlText = xmlText.Replace( "&lsaquo;", "&#8249;" );
					xmlText = xmlText.Replace( "&le;", "&#8804;" );
					xmlText = xmlText.Replace( "&loz;", "&#9674;" );
				}
				// Like "&amp;" and "&lt;", "&quot;" must become numeric here, or the stand-alone
				// ampersand pass below would escape its '&'.
				if ( xmlText.IndexOf( "&q" ) != -1 ) 
				{
					xmlText = xmlText.Replace( "&quot;", "&#34;" );
				}
				// "&gt;" is converted for the same reason, so that the ampersand pass leaves it
				// alone.
				if ( xmlText.IndexOf( "&g" ) != -1 ) 
				{
					xmlText = xmlText.Replace( "&gt;", "&#62;" );
					xmlText = xmlText.Replace( "&ge;", "&#8805;" );
				}
				if ( xmlText.IndexOf( "&n" ) != -1 ) 
				{
					// "&nbsp;" becomes a numeric reference, so the parsed text holds a
					// non-breaking space character rather than a plain space.
					xmlText = xmlText.Replace( "&nbsp;", "&#160;" );
					xmlText = xmlText.Replace( "&ntilde;", "&#241;" );
				}
				if ( xmlText.IndexOf( "&N" ) != -1 ) 
				{
					xmlText = xmlText.Replace( "&Ntilde;", "&#209;" );
				}
				if ( xmlText.IndexOf( "&m" ) != -1 ) 
				{
					xmlText = xmlText.Replace( "&micro;", "&#181;" );
					xmlText = xmlText.Replace( "&macr;", "&#175;" );
					xmlText = xmlText.Replace( "&middot;", "&#183;" );
					xmlText = xmlText.Replace( "&mdash;", "&#8212;" );
				}
				if ( xmlText.IndexOf( "&s" ) != -1 ) 
				{
					xmlText = xmlText.Replace( "&szlig;", "&#223;" );
					xmlText = xmlText.Replace( "&sect;", "&#167;" );
					xmlText = xmlText.Replace( "&sup1;", "&#185;" );
					xmlText = xmlText.Replace( "&sup2;", "&#178;" );
					xmlText = xmlText.Replace( "&sup3;", "&#179;" );
					xmlText = xmlText.Replace( "&scaron;", "&#353;" );
					xmlText = xmlText.Replace( "&sum;", "&#931;" );
				}
				if ( xmlText.IndexOf( "&S" ) != -1 ) 
				{
					xmlText = xmlText.Replace( "&Scaron;", "&#352;" );
				}
				if ( xmlText.IndexOf( "&t" ) != -1 ) 
				{
					xmlText = xmlText.Replace( "&thorn;", "&#254;" );
					xmlText = xmlText.Replace( "&times;", "&#215;" );
					xmlText = xmlText.Replace( "&trade;", "&#8482;" );
					xmlText = xmlText.Replace( "&tilde;", "&#732;" );
				}
				if ( xmlText.IndexOf( "&T" ) != -1 ) 
				{
					xmlText = xmlText.Replace( "&THORN;", "&#222;" );
				}
				if ( xmlText.IndexOf( "&Y" ) != -1 ) 
				{
					xmlText = xmlText.Replace( "&Yacute;", "&#221;" );
					xmlText = xmlText.Replace( "&Yuml;", "&#376;" );
				}
				if ( xmlText.IndexOf( "&y" ) != -1 ) 
				{
					xmlText = xmlText.Replace( "&yacute;", "&#253;" );
					xmlText = xmlText.Replace( "&yuml;", "&#255;" );
					xmlText = xmlText.Replace( "&yen;", "&#165;" );
				}
				if ( xmlText.IndexOf( "&r" ) != -1 ) 
				{
					xmlText = xmlText.Replace( "&raquo;", "&#187;" );
					xmlText = xmlText.Replace( "&reg;", "&#174;" );
					xmlText = xmlText.Replace( "&rsquo;", "&#8217;" );
					xmlText = xmlText.Replace( "&rdquo;", "&#8221;" );
					xmlText = xmlText.Replace( "&rsaquo;", "&#8250;" );
					xmlText = xmlText.Replace( "&radic;", "&#8730;" );
					xmlText = xmlText.Replace( "&ring;", "&#730;" );
				}
				if ( xmlText.IndexOf( "&f" ) != -1 ) 
				{
					xmlText = xmlText.Replace( "&frac14;", "&#188;" );
					xmlText = xmlText.Replace( "&frac12;", "&#189;" );
					xmlText = xmlText.Replace( "&frac34;", "&#190;" );
					xmlText = xmlText.Replace( "&fnof;", "&#402;" );
				}
				if ( xmlText.IndexOf( "&b" ) != -1 ) 
				{
					xmlText = xmlText.Replace( "&brvbar;", "&#166;" );
				}
				if ( xmlText.IndexOf( "&p" ) != -1 ) 
				{
					xmlText = xmlText.Replace( "&para;", "&#182;" );
					xmlText = xmlText.Replace( "&plusmn;", "&#177;" );
					xmlText = xmlText.Replace( "&pound;", "&#163;" );
					xmlText = xmlText.Replace( "&part;", "&#8706;" );
					xmlText = xmlText.Replace( "&permil;", "&#8240;" );
					xmlText = xmlText.Replace( "&prod;", "&#8719;" );
					xmlText = xmlText.Replace( "&pi;", "&#960;" );
				}
				if ( xmlText.IndexOf( "&d" ) != -1 ) 
				{
					xmlText = xmlText.Replace( "&divide;", "&#247;" );
					xmlText = xmlText.Replace( "&deg;", "&#176;" );
					xmlText = xmlText.Replace( "&dot;", "&#729;" );
					xmlText = xmlText.Replace( "&dagger;", "&#8224;" );
					xmlText = xmlText.Replace( "&dblac;", "&#733;" );
				}
				if ( xmlText.IndexOf( "&D" ) != -1 ) 
				{
					xmlText = xmlText.Replace( "&Delta;", "&#916;" );
					xmlText = xmlText.Replace( "&Dagger;", "&#8225;" );
				}
				// This second "&n" group is separate from the earlier one but uses the same guard;
				// its entities do not overlap with "&nbsp;" or "&ntilde;".
				if ( xmlText.IndexOf( "&n" ) != -1 ) 
				{
					xmlText = xmlText.Replace( "&not;", "&#172;" );
					xmlText = xmlText.Replace( "&ne;", "&#8800;" );
					xmlText = xmlText.Replace( "&ndash;", "&#8211;" );
				}
				if ( xmlText.IndexOf( "&b" ) != -1 ) 
				{
					xmlText = xmlText.Replace( "&breve;", "&#728;" );
					xmlText = xmlText.Replace( "&bull;", "&#8226;" );
				}
				// This is the last group; any named entity not listed in the table is caught by
				// the ampersand pass that follows.
				if ( xmlText.IndexOf( "&h" ) != -1 ) 
				{
					xmlText = xmlText.Replace( "&hellip;", "&#8230;" );
				}
			}

			// replace certain ampersands: ones that are stand alone and
			// aren't already entities.
			int amp_index = xmlText.IndexOf( '&' );
			// Any '&' not directly followed by '#' gets "#38;" inserted after it, so "a & b"
			// becomes "a &#38; b". An unlisted entity such as "&foo;" becomes "&#38;foo;" and
			// shows as literal text. A '&' at the very end of the string is also handled.
			while ( amp_index > -1)
			{
				if ( ( xmlText.Length == ( amp_index + 1 ) ) ||
					( xmlText[amp_index+1] != '#' ) )
				{
					xmlText = xmlText.Insert( amp_index+1, "#38;" );
				}
				// The search resumes one character after the '&', which is past any inserted '#',
				// so a reference just created is not processed again.
				amp_index = xmlText.IndexOf( '&', amp_index+1 );
			}

			// replace certain less thans: either stand alone or "<" followed
			// by another "<" or " "
			int less_index = xmlText.IndexOf('<');
			// A '<' is treated as a tag start only when a '>' comes before any further '<'.
			// Otherwise it is replaced by "&#60;". Example: in "a<b <i>x</i>", the first '<' is
			// followed by the '<' of "<i>" before any '>', so the text becomes "a&#60;b <i>x</i>".
			// A '<' followed later by '>' is kept as a tag opener.
			char[] invalidFollowers;
			invalidFollowers = new char[2] { '<', '>' };
			while (less_index > -1)
			{
				// The search starts one past the current '<', so the '<' itself is not counted as
				// its own follower.
				int next_index = xmlText.IndexOfAny(invalidFollowers , less_index + 1);
				if ((next_index == -1) ||
					(xmlText[next_index] == '<'))
				{
					// Removing one character and inserting five shifts the rest of the string. The
					// next search from less_index+1 starts inside the new reference, which holds
					// no '<'.
					xmlText = xmlText.Remove(less_index , 1);
					xmlText = xmlText.Insert(less_index , "&#60;");
				}
				less_index = xmlText.IndexOf('<', less_index+1);
			}
			return xmlText;
		}

		/// <summary>
		/// Self-closes every "&lt;tag" that has neither its own "/&gt;" nor an explicit closing tag
		/// as the next markup. Example: "&lt;img src=a&gt;" becomes "&lt;img src=a/&gt;", while
		/// "&lt;br&gt;&lt;/br&gt;" and "&lt;img src=a /&gt;" stay unchanged. The start-tag match is
		/// a plain prefix search, so it also hits any longer tag name that begins with the same
		/// letters.
		/// </summary>
		private static string EnsureTagClosed( string xmlText, string tag )
		{
			string start_tag = "<" + tag;
			string end_tag = "</" + tag;
			// find a tag that DOESN'T exist
			int startTagIndex = xmlText.IndexOf( start_tag );
			while ( startTagIndex != -1 )
			{
				// Stepping one character past the '<' keeps the tag's own '<' from being found as
				// closeBrace.
				startTagIndex++;
				int closeTag = xmlText.IndexOf( '>', startTagIndex );
				int closeSelfClosedTag = xmlText.IndexOf( "/>", startTagIndex );
				int closeExplicitTag = xmlText.IndexOf( end_tag, startTagIndex );
				int closeBrace = xmlText.IndexOf( '<', startTagIndex );
				// When the tag is already self-closed, the '>' of its "/>" lies one past
				// closeSelfClosedTag, so closeSelfClosedTag is less than closeTag and the tag is
				// skipped. A "/>" found later belongs to another tag. If there is no '>' at all,
				// closeTag is -1 and this test passes, but the innermost check below prevents the
				// insert.
				if ( closeSelfClosedTag == -1 || closeSelfClosedTag >= closeTag )
				{
					// When the next '<' after the tag is exactly the start of "</tag", the element
					// is explicitly closed and no slash is needed.
					if ( closeExplicitTag == -1 || closeExplicitTag != closeBrace )
					{
						if ( closeTag != -1 )
						{
							// The slash goes straight before the first '>', which is assumed to
							// end this tag.
							xmlText = xmlText.Insert( closeTag, "/" );
						}
					}
				}
				// The search continues from two characters past the matched '<', which is past any
				// slash just inserted before a later '>'.
				startTagIndex = xmlText.IndexOf( start_tag, startTagIndex + 1 );
			}
			return xmlText;
		}

		/// <summary>
		/// Keeps only the span from "&lt;body" through the matching "&lt;/body&gt;", dropping html
		/// and head wrappers. Example: "&lt;html&gt;&lt;body&gt;Hi&lt;/body&gt;&lt;/html&gt;"
		/// becomes "&lt;body&gt;Hi&lt;/body&gt;". Both searches ignore case. When either tag is
		/// missing, the text is returned unchanged, and null becomes an empty string.
		/// </summary>
		private static string TrimBody( string xmlText )
		{
			if ( xmlText == null )
				return "";
			int startBodyIndex = CultureInfo.InvariantCulture.CompareInfo.IndexOf(xmlText, "<body", CompareOptions.IgnoreCase);
			if ( startBodyIndex >=0 )
			{
				// The closing search starts six characters after "<body", past the five-character
				// tag name and one more character.
				int endBodyIndex = CultureInfo.InvariantCulture.CompareInfo.IndexOf(xmlText, "</body>", startBodyIndex + 6, CompareOptions.IgnoreCase);
				// find the end and cut
				if ( endBodyIndex > 0 )
				{
					// The kept length includes "</body>" itself, so the body element stays intact
					// and is later handled by the translator's body branch.
					xmlText = xmlText.Substring( startBodyIndex, (endBodyIndex-startBodyIndex)+"</body>".Length );
				}
			}
			return xmlText;
		}

        #region Public class methods------------- ---------------------------------
        
		/// <summary>
		/// Walks the top-level nodes of the parsed markup and appends fragments to the TortavioText.
		/// Any exception stops translation and is recorded in Errors; fragments added up to that
		/// point are kept.
		/// </summary>
		internal void ToTextFragments()
		{
			// DocumentElement is null when the default constructor was used or when loading
			// failed, and then no fragments are produced.
			if ( this.DocumentElement != null )
			{
				try
				{
					// loop through each node, starting it the override DocumentElement
					foreach ( XmlNode node in this.DocumentElement.ChildNodes )
					{
						// Each top-level child starts a recursive walk that covers all of its
						// descendants.
						TranslateXmlNodeIntoTextFragment( node );
					}
				} 
				catch ( Exception e )
				{
					errors.Add( "Error during translation. " + e.Message );
				}
			}
		}

        #endregion

        #region Private and internal class methods------------- ---------------------------------

		/// <summary>
		/// Builds fragments for one node and then for its children. An element first gets its own
		/// fragment, either a default one at top level or one built from its parent element's
		/// fragment. The fragment is adjusted by tag and attributes, then the children are walked,
		/// and finally closing breaks are added for blocks. Because tf is a shared field, after the
		/// child loop it holds whatever fragment the last descendant left there, so closing-break
		/// fragments are built from that fragment.
		/// </summary>
		private void	TranslateXmlNodeIntoTextFragment( XmlNode node )
		{
			if ( node != null )
			{
				 // If the parent node is rootStr, this is the root-level node,
				// and we should create a brand new text fragment that does NOT
				// inherit (implicitly) from another one.
				if ( node.ParentNode.Name == rootStr )
				{
					// Top-level nodes start from the TortavioText's default fragment. LevelID 0
					// marks normal baseline text; sup and sub raise it.
					tf = _text.CreateDefaultFragment( node );
					tf.LevelID = 0;
					// Every element and text node fragment is registered so its children can find
					// it by node identity.
					nodeTextFragments.Add( tf );
				}
				else if ( node.ParentNode != null )
				{
					// A linear search over all registered fragments finds the parent's fragment.
					// The new fragment starts from it and keeps a link to it through
					// ParentFragment, which list handling uses for nesting.
					foreach ( TextFragment previous_tf in nodeTextFragments )
					{
						if ( previous_tf.Node.Equals( node.ParentNode ) )
						{
							tf = new TextFragment( previous_tf );
							tf.Node = node;
							tf.ParentFragment = previous_tf;
							nodeTextFragments.Add( tf );
							break;
						}
					}
				}

				// Invariant lower-casing makes every tag comparison below case-insensitive and
				// independent of the current culture.
				string nodeNameLower = node.Name.ToLower( CultureInfo.InvariantCulture );

				// we have a PCDATA node
				if ( nodeNameLower == "#text" || nodeNameLower == "#significant-whitespace" )
				{
					// Each text run gets a new id, which every fragment WrapNodeText creates from
					// it shares. Whitespace removal is requested, unlike for CDATA.
					_id++;
					tf.ID = _id;
					WrapNodeText( node.InnerText, _text, true );
				}
				else
				{
					// handle CDATA text
					if ( nodeNameLower == "#cdata-section" )
					{
						// CDATA content comes from xmp sections and keeps its line structure.
						// "\r\n" is first folded to "\r"; each "\r" then ends a line and emits a
						// separate "\r" fragment, and lines are wrapped with whitespace kept.
						// Example: "ab\r\ncd" becomes "ab\rcd", which yields the fragments for
						// "ab", then "\r", then those for "cd". A lone "\n" is not treated as a
						// break here.
						_id++;
						tf.ID = _id;
						int endIndex;
						int startIndex = 0;
						string nodeText = node.InnerText.Replace( "\r\n", "\r" );
						do 
						{
							endIndex = nodeText.IndexOf( "\r", startIndex );
						
							if ( endIndex > -1 )
							{
								// A CR that directly follows the previous break gives no break
								// fragment and is skipped.
								if ( endIndex != ( startIndex ) )
								{
									WrapNodeText(nodeText.Substring( startIndex, endIndex - startIndex), _text, false );
									// The break fragment is built from the last text fragment, so
									// it carries the same formatting and id.
									tf = new TextFragment( tf );
									tf.ID = _id;
									tf.text = "\r";
									_text.AddFragment( tf );
									// A fresh fragment is started only if text follows the break.
									// Otherwise tf remains the "\r" fragment already added.
									if ( endIndex < ( nodeText.Length - 1 ) )
									{
										tf = new TextFragment( tf );
										tf.ID = _id;
									}
								}
								startIndex = endIndex + 1;
							}
						} while ( endIndex > -1 );
						// Text after the last "\r", or the whole content when it has none, is
						// wrapped here.
						if ( startIndex != nodeText.Length )
						{
							WrapNodeText( nodeText.Substring( startIndex ) , _text, false );
						}
					}
					else // we're not the 'PCDATA' node
					{
                        // Reset some of the special notes we needed to look-ahead for
                        // in prior nodes.
                        TextFragment previous_xeTag = null;
                        // createTextFragment false means the generic attribute pass and the
                        // recursion into children are skipped; img, head and comment nodes set it.
                        bool createTextFragment = true;

                        // we have images, a break tag, or perhaps the text doesn't even show up?
						if ( nodeNameLower == "img" )
						{
							// Image attributes are read into an HTMLImage. Numeric attributes that
							// fail to parse are ignored and keep the image's defaults. Attribute
							// names and values are lower-cased for matching, but src and title are
							// taken from the unmodified value, so their case is kept.
							string theSource = "";
							float imgWidth = 0;
							float imgHeight = 0;
							int imgBorder = 0;
							createTextFragment = false;

							HTMLImage htmlimg =  new HTMLImage( htmlLabelCtrl );

							foreach ( XmlAttribute attr in node.Attributes )
							{
								string attr_name = attr.Name.ToLower( CultureInfo.InvariantCulture );
								string attr_value = attr.Value.ToLower( CultureInfo.InvariantCulture );
	
								// An unknown align value leaves the image's default alignment.
								if ( attr_name == "align" )
								{
									switch ( attr_value )
									{
										case "top":
											htmlimg.Alignment = ImageAlignment.Top;
											break;
										case "middle": 
											htmlimg.Alignment = ImageAlignment.Middle;
											break;
										case "bottom":
											htmlimg.Alignment = ImageAlignment.Bottom;
											break;
										case "left":
											htmlimg.Alignment = ImageAlignment.Left;
											break;
										case "right":
											htmlimg.Alignment = ImageAlignment.Right;
											break;
									}
								}
								else if ( attr_name == "width" )
								{
									try
									{
										// float.Parse here uses the current culture, unlike the
										// font and color parsing further down, which passes the
										// invariant culture.
										imgWidth = float.Parse( attr_value );
										htmlimg.Width = imgWidth;
									}
									catch
									{
										//Don't want to crash, but this is an error
									}
								}
								else if ( attr_name == "height" )
								{
									try
									{
										imgHeight = float.Parse( attr_value );
										htmlimg.Height = imgHeight;
									}
									catch
									{
										//Don't want to crash, but this is an error
									}
								}
								else if ( attr_name == "border" )
								{
									try
									{
										imgBorder = Int32.Parse( attr_value );
										htmlimg.Border = imgBorder;
									}
									catch
									{
										//Don't want to crash, but this is an error
									}
								}
								else if ( attr_name == "hspace" )
								{
									try
									{
										int imgHorzSpace = Int32.Parse( attr_value );
										htmlimg.HSpace = imgHorzSpace;
									}
									catch
									{
										//Don't want to crash, but this is an error
									}
								}
								else if ( attr_name == "vspace" )
								{
									try
									{
										int imgVertSpace = Int32.Parse( attr_value );
										htmlimg.VSpace = imgVertSpace;
									}
									catch
									{
										//Don't want to crash, but this is an error
									}
								}
								else if ( attr_name == "lspace" )
								{
									try
									{
										int imgLeftSpace = Int32.Parse( attr_value );
										htmlimg.LSpace = imgLeftSpace;
									}
									catch
									{
										//Don't want to crash, but this is an error
									}
								}
								else if ( attr_name == "rspace" )
								{
									try
									{
										int imgRightSpace = Int32.Parse( attr_value );
										htmlimg.RSpace = imgRightSpace;
									}
									catch
									{
										//Don't want to crash, but this is an error
									}
								}
								else if ( attr_name == "tspace" )
								{
									try
									{
										int imgTopMargin = Int32.Parse( attr_value );
										htmlimg.TSpace = imgTopMargin;
									}
									catch
									{
										//Don't want to crash, but this is an error
									}
								}
								else if ( attr_name == "bspace" )
								{
									try
									{
										int imgBottomSpace = Int32.Parse( attr_value );
										htmlimg.BSpace = imgBottomSpace;
									}
									catch
									{
										//Don't want to crash, but this is an error
									}
								}
								else if ( attr_name == "src" )
								{
									theSource = attr.Value;
									htmlimg.FileName = theSource;
								}
								else if ( attr_name == "title" || attr_name == "tooltip")
								{
									// The tooltip is set here because the generic attribute pass
									// is skipped for images.
									tf.ToolTip = attr.Value;
								}
							}


							// The control's parse event runs only when a src is present. Its
							// handler may replace the source, alignment, size, border and spacing,
							// or supply a ready Image.
							if ( theSource.Length > 0 )
							{
								ParseImgTagEventArgs e = new ParseImgTagEventArgs();
								e.Source = theSource;
								e.Alignment = htmlimg.Alignment;
								e.ImageSize = new SizeF( imgWidth, imgHeight );
								e.BorderWidth = imgBorder;
								e.Space = htmlimg.Space;
								htmlLabelCtrl.OnParseImgTag( ref e );
								theSource = e.Source;
								htmlimg.Alignment = e.Alignment;
								// A size component the handler leaves at 0 keeps the value from
								// the attributes. Example: width="50" with no height gives
								// ImageSize (50, 0), so only the width is set.
								if ( e.ImageSize.Width != 0 )
								{
									htmlimg.Width = e.ImageSize.Width;
								}
								if ( e.ImageSize.Height != 0 )
								{
									htmlimg.Height = e.ImageSize.Height;
								}
								// Border and spacing are taken back from the event
								// unconditionally, so a handler that changes them overrides the
								// attributes.
								htmlimg.Border = e.BorderWidth;
								htmlimg.Space = e.Space;
								if ( e.Image != null )
								{
									htmlimg.Image = e.Image;
									// The disposal flag is only taken over together with an image
									// supplied by the handler.
									htmlimg.DisposeImageWhenDone = e.DisposeImageWhenDone;
								}

								string actual_path = theSource;
								// The image is loaded only when the handler did not provide one.
								if ( htmlimg.Image == null )
								{
									string lowerpath = actual_path.ToLower( CultureInfo.InvariantCulture );
									// A source like "resource:MyLib.dll.Pics.a.png" selects an
									// embedded resource. ".dll." is searched first and ".exe."
									// only if it is absent. The assembly name becomes "MyLib.dll",
									// reduced to "mylib" and matched against the simple names of
									// assemblies already loaded in the AppDomain; the rest,
									// "Pics.a.png", is the manifest resource name. Any failure is
									// swallowed and the image stays null.
									int res_index = lowerpath.IndexOf( "resource:" );
									// we're supposed to find it in the resource
									if ( res_index >= 0 )
									{
										try
										{
											res_index += "resource:".Length;
											// look for something named dll or exe ...
											int dot_index = lowerpath.IndexOf( ".dll.", res_index );
											if ( dot_index < 0 )
												dot_index = lowerpath.IndexOf( ".exe.", res_index );
											// found the end of the object name
											if ( dot_index >= 0 )
											{
												// The length dot_index + 4 - res_index takes the
												// name up to and including the four-character
												// extension.
												string assembly_name = actual_path.Substring( res_index, dot_index + 4 - res_index );
												string lower_assembly_name = Path.GetFileNameWithoutExtension( assembly_name ).ToLower();
												Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
												foreach ( Assembly a in assemblies )
												{
													string lower_assem = a.GetName().Name.ToLower();
													if ( lower_assembly_name == lower_assem )
													{
														// The resource name starts after the five-character
														// ".dll." or ".exe." separator.
														string object_name = actual_path.Substring( dot_index + 5, actual_path.Length - ( dot_index + 5 ) );
														htmlimg.Image = new Bitmap( a.GetManifestResourceStream( object_name ) );
														break;
													}
												}
											}
										}
										catch
										{
										}
									}
									else if ( actual_path.Length > 0 )
									{
										// A leading separator is removed because Path.Combine
										// returns a rooted second argument unchanged, which would
										// drop the current directory.
										if ( actual_path[ 0 ] == Path.DirectorySeparatorChar )
											actual_path = actual_path.Substring( 1, actual_path.Length - 1 );
										string newloc = Path.Combine( Directory.GetCurrentDirectory(), actual_path );
										// A missing or unreadable file leaves the image null
										// without logging an error.
										if ( File.Exists( newloc ) )
										{
											try
											{
												htmlimg.Image = new Bitmap( newloc );
											}
											catch
											{
											}
										}
									}
								}
							}
							// The image fragment is added, and tf is replaced by a fresh fragment
							// built from it so that later changes through tf do not alter the
							// fragment just added.
							tf.HTMLImg = htmlimg;
							_text.AddFragment( tf );
							tf = new TextFragment( tf );
							tf.ID = _id;
						}       // end if (nodeNameLower == "img")
						else if ( nodeNameLower == "p" ) 
						{
							// A paragraph must start after a blank line. If the last fragment is
							// text, two "\r" are added; after a br ("\n"), only one is added; if
							// the last fragment is already "\r", none is added. At the very start
							// of the text, nothing is added.
							if ( _text.TextFragments.Count > 0 )
							{
								TextFragment previous_tf = _text.TextFragments[ _text.TextFragments.Count - 1 ];
								if ( previous_tf.text != "\r" ) 
								{
									TextFragment newTF = new TextFragment( tf );
									newTF.text = "\r" ;
									_text.AddFragment( newTF );
									if ( previous_tf.text != "\n" )
									{
										newTF = new TextFragment( tf );
										newTF.text = "\r";
										_text.AddFragment( newTF );
									}
								}
							}
							// Justification applies to tf and to what follows it, not to the break
							// fragments above, which were built earlier. An unrecognized align
							// value sets Left.
							foreach ( XmlAttribute attr in node.Attributes )
							{
								string attr_name = attr.Name.ToLower( CultureInfo.InvariantCulture );
								if ( attr_name == "align" )
								{
									string attr_value = attr.Value.ToLower( CultureInfo.InvariantCulture );
									if ( attr_value == "right" )
									{
										tf.Justification = TextJustification.Right;
									}
									else if ( attr_value == "center" )
									{
										tf.Justification = TextJustification.Center;
									}
									else if ( attr_value == "justify" )
									{
										tf.Justification = TextJustification.Justify;
									}
									else
									{
										tf.Justification = TextJustification.Left;
									}
								}
							}

						}   // end if (nodeNameLower == "p") 
						else if ( nodeNameLower == "div" ) 
						{
							// A div needs only one line break before it, and only if the last
							// fragment is not already a break.
							if ( _text.TextFragments.Count > 0 )
							{
								TextFragment previous_tf = _text.TextFragments[ _text.TextFragments.Count - 1 ];
								if ( previous_tf.text != "\r" && previous_tf.text != "\n" ) 
								{
									TextFragment newTF = new TextFragment( tf );
									newTF.text = "\r" ;
									_text.AddFragment( newTF );
								}
							}
							foreach ( XmlAttribute attr in node.Attributes )
							{
								string attr_name = attr.Name.ToLower( CultureInfo.InvariantCulture );
								if ( attr_name == "align" )
								{
									string attr_value = attr.Value.ToLower( CultureInfo.InvariantCulture );
									if ( attr_value == "right")
									{
										tf.Justification = TextJustification.Right;
									}
									else if ( attr_value == "center")
									{
										tf.Justification = TextJustification.Center;
									}
									else if ( attr_value == "justify")
									{
										tf.Justification = TextJustification.Justify;
									}
									else
									{
										tf.Justification = TextJustification.Left;
									}
								}
							}
						}   // end if (nodeNameLower == "div") 
						else if ( nodeNameLower == "shy" ) // SoftHyphen
						{
							// The soft-hyphen element marks a possible hyphenation point after the
							// preceding fragment. With no fragments yet, it has no effect.
							if ( _text.TextFragments.Count > 0 )
							{
								TextFragment previous_tf = _text.TextFragments[ _text.TextFragments.Count - 1 ];
								previous_tf.SoftHyphen = true;
							}
						}
						else 
						{
							// Lists
							if ( nodeNameLower == "ol" || nodeNameLower == "ul" )
							{
								// Each nested list indents by 2.5 times the font size in points
								// beyond its parent element's indent. Example: with a 10 pt font,
								// an outer list has indent 25 and a list directly inside it has
								// 50. The parent fragment is saved in previous_xeTag so the
								// closing break can return to the outer settings.
								tf.Justification = TextJustification.Left;
								previous_xeTag = tf.ParentFragment;
								if ( tf.ParentFragment != null && tf.ParentFragment.ListIndent > 0f )
								{
									tf.ListIndent = tf.ParentFragment.ListIndent + tf.font.SizeInPoints * 2.5f;
								}
								else
								{
									tf.ListIndent = tf.font.SizeInPoints * 2.5f;
								}
								// ListIndex starts at 0 because each li adds one before it is
								// displayed.
								tf.ListIndex = 0;
								if ( nodeNameLower == "ol" )
								{
									tf.ListType = TextFragment.HTMLListType.Ordererd;
									tf.ListRenderType = TextFragment.HTMLListRenderType.Numeric;
								}
								else
								{
									tf.ListType = TextFragment.HTMLListType.Unordered;
									tf.ListRenderType = TextFragment.HTMLListRenderType.Disc;

									// A ul whose parent element's fragment is itself an unordered
									// list changes bullet style: Circle under Disc, otherwise
									// Square.
									if ( tf.ParentFragment != null )
									{
										if ( tf.ParentFragment.ListType == TextFragment.HTMLListType.Unordered )
										{
											if ( tf.ParentFragment.ListRenderType == TextFragment.HTMLListRenderType.Disc ) 
											{
												tf.ListRenderType = TextFragment.HTMLListRenderType.Circle;
											}
											else 
											{
												tf.ListRenderType = TextFragment.HTMLListRenderType.Square;
											}
										}
									}
								}
								foreach ( XmlAttribute attr in node.Attributes )
								{
									string attr_name = attr.Name.ToLower( CultureInfo.InvariantCulture );
									if ( attr_name == "start" )
									{
										int attr_value;
										// ListIndex is set to start - 1, so start="5" makes the
										// first item number 5. A value that fails to parse leaves
										// the index at 0.
										if ( Int32.TryParse( attr.Value, out attr_value ) )
										{
											tf.ListIndex = attr_value - 1;
										}
									}
									else if ( attr_name == "type" )
									{
										// Type values are case-sensitive. "r" and "R" are accepted
										// alongside "i" and "I", and the bullet names only in
										// all-lower or all-upper case.
										switch ( attr.Value )
										{
											case "1":
												tf.ListRenderType = TextFragment.HTMLListRenderType.Numeric;
												break;
											case "r":
											case "i":
												tf.ListRenderType = TextFragment.HTMLListRenderType.LowerRoman;
												break;
											case "R":
											case "I":
												tf.ListRenderType = TextFragment.HTMLListRenderType.UpperRoman;
												break;
											case "a":
												tf.ListRenderType = TextFragment.HTMLListRenderType.LowerAlpha;
												break;
											case "A":
												tf.ListRenderType = TextFragment.HTMLListRenderType.UpperAlpha;
												break;
											case "disc":
											case "DISC":
												tf.ListRenderType = TextFragment.HTMLListRenderType.Disc;
												break;
											case "square":
											case "SQUARE":
												tf.ListRenderType = TextFragment.HTMLListRenderType.Square;
												break;
											case "circle":
											case "CIRCLE":
												tf.ListRenderType = TextFragment.HTMLListRenderType.Circle;
												break;
										}
									}
								}
							} // ol || ul
							else if ( nodeNameLower == "li" ) 
							{
								// An li outside any list acts like a disc-bulleted item at a
								// single indent level.
								if ( tf.ListType == TextFragment.HTMLListType.None )
								{
									tf.ListIndent = tf.font.SizeInPoints * 2.5f;
									tf.ListIndex += 1;
									tf.Justification = TextJustification.Left;
									tf.ListType = TextFragment.HTMLListType.Unordered;
									tf.ListRenderType = TextFragment.HTMLListRenderType.Disc;
								}
								if ( tf.ParentFragment != null )
								{
									// Both the item and the list's fragment get the list's count
									// plus one; storing it back on the parent lets the next
									// sibling continue counting. Example: ol start="3" sets the
									// list to 2, the first li becomes 3 and the second 4.
									tf.ParentFragment.ListIndex = tf.ListIndex = tf.ParentFragment.ListIndex + 1;
								}

								TextFragment newTF;
								if ( _text.TextFragments.Count > 0 )
								{
									// A trailing "\r" is replaced by the item's own break, so
									// consecutive items do not produce double line breaks. That
									// break also clears floating images.
									if ( _text.TextFragments[ _text.TextFragments.Count - 1 ].text == "\r" )
									{
										TextFragment itemToBeRemoved = _text.TextFragments[ _text.TextFragments.Count - 1];
										_text.TextFragments.Remove(itemToBeRemoved);
									}
									newTF = new TextFragment( tf );
									newTF.text = "\r";
									newTF.ClearImages = TextFragment.ClearImagesOnNewLine.All;
									_text.AddFragment( newTF );
								}
								else
								{
									newTF = new TextFragment( tf );
									newTF.text = "\r";
									newTF.ClearImages = TextFragment.ClearImagesOnNewLine.All;
									_text.AddFragment( newTF );
								}

								// The first-line flag goes on the break fragment that starts the
								// list's first item.
								if ( tf.ListIndex == 1 )
								{
									newTF.FirstLineInList = true;
								}

								foreach ( XmlAttribute attr in node.Attributes )
								{
									string attr_name = attr.Name.ToLower( CultureInfo.InvariantCulture );
									if ( attr_name == "value" )
									{
										int attr_value;
										if ( Int32.TryParse( attr.Value, out attr_value ) )
										{
											// The value attribute changes only the item and its
											// break, not the list's count. Example: items 1,
											// value="10", then a plain item give 1, 10, 3.
											tf.ListIndex = newTF.ListIndex = attr_value;
										}
									}
								}
							} // li
							else if ( nodeNameLower == "nowrap" )
							{
								// NoWrapToggle flips on every nowrap element in the document, and
								// each fragment records the state at its opening.
								tf.NoWrap = true;
								NoWrapToggle = !NoWrapToggle;
								tf.NoWrapToggle = NoWrapToggle;
							}
							else if ( nodeNameLower == "tab" )
							{
								// The tab element's own fragment is added with the TabStop flag.
								tf.TabStop = true;
								_text.AddFragment( tf );
							}
							else if ( nodeNameLower == "body" )
							{
								foreach ( XmlAttribute attr in node.Attributes )
								{
									if ( attr.Name.ToLower( CultureInfo.InvariantCulture ) == "text" )
									{
										// The body's text attribute sets the default color
										// inherited by all content.
										tf.color = TranslateXhtmlColorIntoColorFromArgb( attr.Value );
									}
								}
							}
							else if ( nodeNameLower == "br" )
							{
								// A br becomes a "\n" fragment, which the p and div checks treat
								// as an existing line break. Floating images are not cleared
								// unless a clear attribute says so; an unknown clear value keeps
								// None.
								tf.text = "\n";
								tf.ClearImages = TextFragment.ClearImagesOnNewLine.None;

								foreach ( XmlAttribute attr in node.Attributes )
								{
									if ( attr.Name.ToLower(CultureInfo.InvariantCulture) == "clear" )
									{
										string val = attr.Value.ToLower(CultureInfo.InvariantCulture);
										switch ( val )
										{
											case "all":
												tf.ClearImages = TextFragment.ClearImagesOnNewLine.All;
												break;
											case "left":
												tf.ClearImages = TextFragment.ClearImagesOnNewLine.Left;
												break;
											case "right":
												tf.ClearImages = TextFragment.ClearImagesOnNewLine.Right;
												break;
											case "none":
												tf.ClearImages = TextFragment.ClearImagesOnNewLine.None;
												break;
										}
									}
								}
								_text.AddFragment( tf );
							}
							else if ( nodeNameLower.Length == 2 && nodeNameLower[0] == 'h' )
							{
								// Any two-letter name starting with 'h' enters here. A non-digit
								// second letter, as in "hr", makes Int32.Parse throw, and the
								// empty catch ignores it.
								try
								{
									int number = Int32.Parse( nodeNameLower.Substring( 1, 1 ) );
									if ( number >= 1 && number <= 6 )
									{
                                        TextFragment newTF = new TextFragment( tf );
										newTF.text = "\r" ;
										_text.AddFragment( newTF );
										tf.fontStyle |= FontStyle.Bold;
										// The scale factor is (6 - n)/3 + 1. Example: h1 gives
										// 2.667 times the current size, h3 gives 2.0 and h6 gives
										// 1.0.
										tf.fontSize = ( ( 6 - number ) / 3f + 1.0f ) * tf.fontSize;
									}
								}
								catch
								{
								}
							}
							else if ( nodeNameLower == "b" || nodeNameLower == "strong" )
							{
								tf.fontStyle |= FontStyle.Bold;
							}
							else if ( nodeNameLower == "i" || nodeNameLower == "em" || nodeNameLower == "cite" || nodeNameLower == "dfn" || nodeNameLower == "var" )
							{
								tf.fontStyle |= FontStyle.Italic;
							}
							else if ( nodeNameLower == "u" )
							{
								tf.Underline = true;
							}
							else if ( nodeNameLower == "sup" || nodeNameLower == "sub" )
							{
								// Each sup or sub gets its own LevelID from an increasing counter,
								// while top-level text has 0.
								tf.LevelID = ++_levelID;
								tf.level = ( nodeNameLower == "sup" ) ?
									TextFragment.SymbolDepth.Superscript :
									TextFragment.SymbolDepth.Subscript;
								// Without font-based metrics, the size is scaled by the control's
								// fixed factor and the baseline shift uses the fixed ascent
								// ratios.
								if ( !_text.HTMLLabelCtrl.SuperSubscriptFromFont )
								{
									tf.fontSize = _text.HTMLLabelCtrl.SuperSubscriptSize * tf.fontSize;
									if ( nodeNameLower == "sup" )
										tf.SuperAscentRatio = 0.625f;
									else
										tf.SubAscentRatio = ( 1f / 6f );
								}
								else
								{
									// The font is measured at 100 px on a small 96-dpi bitmap, so
									// superSizePX / 100 is a direct scale factor. Example:
									// superSizePX 58 scales a 10 pt font to 5.8 pt. The offset
									// ratio is taken relative to ascentPixels.
									TextFragment measureFragment = new TextFragment( tf );
									measureFragment.fontUnit = GraphicsUnit.Pixel;
									measureFragment.fontSize = 100;
									Bitmap tempBMP = new Bitmap( 2, 2, System.Drawing.Imaging.PixelFormat.Format24bppRgb );
									tempBMP.SetResolution( 96, 96 );
									Graphics tempGraphic = Graphics.FromImage( tempBMP );
									try
									{
										measureFragment.GetFontMetrics( tempGraphic, _text.HTMLLabelCtrl.UseCompatibleTextRendering );
									}
									finally
									{
										tempGraphic.Dispose();
										tempBMP.Dispose();
										measureFragment.Dispose();
									}
									if ( nodeNameLower == "sup" )
									{
										tf.fontSize = measureFragment.Metrics.superSizePX / 100f * tf.fontSize;
										tf.SuperAscentRatio = measureFragment.Metrics.superOffset / measureFragment.Metrics.ascentPixels;
									}
									else
									{
										tf.fontSize = measureFragment.Metrics.subSizePX / 100f * tf.fontSize;
										tf.SubAscentRatio =  measureFragment.Metrics.subOffset / measureFragment.Metrics.ascentPixels;
									}
								}
							}
							else if ( nodeNameLower == "s" || nodeNameLower == "strike" )
							{
								// This sets the StrikeThrough property, whereas the style
								// attribute's line-through sets FontStyle.Strikeout instead.
								tf.StrikeThrough = true;
							}
							else if ( nodeNameLower == "tt" || nodeNameLower == "code" || nodeNameLower == "samp" )
							{
								tf.fontName = "Courier New";
							}
							else if ( nodeNameLower == "big" )
							{
								// 'big' enlarges the current font by a third
								tf.fontSize = 1.333f * tf.fontSize;
							}
							else if ( nodeNameLower == "small" )
							{
								// 'small' reduces the current font to two thirds
								tf.fontSize = 0.666f * tf.fontSize;
							}
							// Hyperlink support
							else if ( nodeNameLower == "a" )
							{
								// Link fragments take underline and color from the control. A
								// Hyperlink object is attached only when an href attribute is
								// present.
								tf.Underline = _text.HTMLLabelCtrl.UnderlineLinks;
								tf.color = _text.HTMLLabelCtrl.HyperlinkColor;
								Hyperlink aHyperLink = new Hyperlink();
								foreach ( XmlAttribute attr in node.Attributes )
								{
									if ( attr.Name.ToLower(CultureInfo.InvariantCulture) == "href" )
									{
										aHyperLink.HRef = attr.Value;
										tf.Hyperlink = aHyperLink;
									}
								}
							}
							else if ( nodeNameLower == "blur" )
							{
								// A glow defaults to yellow with radius 3 and no offset.
								BlurParams bp = new BlurParams();
								bp.Enabled = true;
								bp.BlurColor = Color.Yellow;
								bp.Radius = 3;
								int xOffset = 0;
								int yOffset = 0;
								foreach ( XmlAttribute attr in node.Attributes )
								{
									string attr_name = attr.Name.ToLower(CultureInfo.InvariantCulture);
									if ( attr_name == "color" )
									{
										bp.BlurColor = TranslateXhtmlColorIntoColorFromArgb( attr.Value );
									}
									if ( attr_name == "r" || attr_name == "radius" )
									{
										int radius = 3;
										// TryParse sets radius to 0 on failure, so an unparsable
										// radius gives 0, not the default 3. A negative radius
										// becomes its absolute value.
										Int32.TryParse( attr.Value, out radius );
										bp.Radius = Math.Abs( radius );
									}
									if ( attr_name == "x" || attr_name == "xoffset" )
									{
										Int32.TryParse( attr.Value, out xOffset );
									}
									if ( attr_name == "y" || attr_name == "yoffset" )
									{
										Int32.TryParse( attr.Value, out yOffset );
									}
								}
								// The offset is assigned only when at least one component is
								// nonzero; unparsable offsets become 0.
								if ( xOffset != 0 || yOffset != 0 )
								{
									bp.Offset = new Point( xOffset, yOffset );
								}
								tf.Glow = bp;
							}
                            else if ( nodeNameLower == "basefont" )
                            {
                                // basefont size accepts "12pt" (points), "16px" (pixels) or a
                                // plain HTML size from 1 to 7, which is mapped by
                                // TranslateFontSize. Int32.Parse rejects values like "10.5pt", and
                                // the exception ends the whole translation in ToTextFragments.
                                foreach ( XmlAttribute attr in node.Attributes )
                                {
                                    if ( attr.Name.ToLower( CultureInfo.InvariantCulture ) == "size" )
                                    {
                                        string temp = attr.Value.ToLower( CultureInfo.InvariantCulture );
                                        // The unit search is case-sensitive and runs on the
                                        // original value; a unit at position 0 does not count as a
                                        // unit.
                                        int unitSize_index = attr.Value.IndexOf( "pt" );
                                        if ( unitSize_index > 0 )
                                        {
                                            temp = temp.Substring( 0, unitSize_index );
                                            tf.fontSize = Int32.Parse( temp, CultureInfo.InvariantCulture );
                                            tf.fontUnit = GraphicsUnit.Point;
                                        }
                                        else
                                        {
                                            unitSize_index = attr.Value.IndexOf( "px" );
                                            if ( unitSize_index > 0 )
                                            {
                                                temp = temp.Substring( 0, unitSize_index );
                                                tf.fontSize = Int32.Parse( temp, CultureInfo.InvariantCulture );
                                                tf.fontUnit = GraphicsUnit.Pixel;
                                            }
                                            else
                                            {
                                                tf.fontSize = TranslateFontSize( Int32.Parse( attr.Value, CultureInfo.InvariantCulture ) );
                                            }
                                        }
                                    }
                                }
                            }
                            else if ( nodeNameLower == "font" )
                            {
                                foreach ( XmlAttribute attr in node.Attributes )
                                {
                                    if ( attr.Name.ToLower( CultureInfo.InvariantCulture ) == "face" )
                                    {
                                        string cssFontName;
                                        // Only the first name of a comma-separated list is used.
                                        // Example: "Arial, sans-serif" gives "Arial".
                                        int commaChar = attr.Value.IndexOf( ',' );
                                        if ( commaChar > 0 )
                                        {
                                            cssFontName = attr.Value.Substring( 0, commaChar );
                                        }
                                        else
                                            cssFontName = attr.Value;
                                        // Change the font name
                                        try
                                        {
                                            tf.fontName = cssFontName;
                                        } catch ( Exception ex )
                                        {
                                            errors.Add( ex.Message );
                                        }
                                    }
                                    if ( attr.Name.ToLower( CultureInfo.InvariantCulture ) == "size" )
                                    {
                                        // A signed size is relative, scaling the current size by 1
                                        // + 0.2 per step. Example: "+2" on 10 gives 14, and "-1"
                                        // gives 8.
                                        if ( attr.Value.StartsWith( "+" ) | attr.Value.StartsWith( "-" ) )
                                        {
                                            // font sizes that are "size" to base font size
                                            tf.fontSize = (1 + ( float.Parse( attr.Value, CultureInfo.InvariantCulture ) * 0.2f )) * tf.fontSize;
                                        }
                                        else
                                        {
                                            string temp = attr.Value.ToLower( CultureInfo.InvariantCulture );
                                            int unitSize_index = attr.Value.IndexOf( "pt" );
                                            if ( unitSize_index > 0 )
                                            {
                                                temp = temp.Substring( 0, unitSize_index );
                                                tf.fontSize = float.Parse( temp, CultureInfo.InvariantCulture );
                                                tf.fontUnit = GraphicsUnit.Point;
                                            }
                                            else
                                            {
                                                unitSize_index = attr.Value.IndexOf( "px" );
                                                if ( unitSize_index > 0 )
                                                {
                                                    temp = temp.Substring( 0, unitSize_index );
                                                    tf.fontSize = float.Parse( temp, CultureInfo.InvariantCulture );
                                                    tf.fontUnit = GraphicsUnit.Pixel;
                                                }
                                                else
                                                {
                                                    // Plain sizes up to 7 are mapped through the HTML
                                                    // size table, and larger values are used as they
                                                    // are.
                                                    tf.fontSize = TranslateFontSize( float.Parse( attr.Value, CultureInfo.InvariantCulture ) );
                                                }
                                            }
                                        }
                                    }
                                    else if ( attr.Name.ToLower( CultureInfo.InvariantCulture ) == "color" )
                                    {
                                        tf.color = TranslateXhtmlColorIntoColorFromArgb( attr.Value );
                                    }
                                }
                            }
                            // All significant HTML tags have been checked, we should
                            // check for any non-significant tags and lets discard them.
                            else if ( nodeNameLower == "head" || nodeNameLower == "#comment" )
                            {
                                // Head elements and comments produce no fragments of their own,
                                // and their children are not visited.
                                createTextFragment = false;
                            }
                        } // end else if ((e == "p") || 
                        // This generic pass handles tooltips, background colors and inline styles
                        // for every element that keeps its fragment, then visits its children.
                        if ( createTextFragment )
                        {
                            foreach ( XmlAttribute attr in node.Attributes )
                            {
                                string attr_name = attr.Name.ToLower(CultureInfo.InvariantCulture);
                                if ( attr_name == "title" || attr_name == "tooltip" )
                                {
                                    tf.ToolTip = attr.Value;
                                }
                                if ( attr_name == "bgcolor" )
                                {
                                    // On p and div, bgcolor colors the whole paragraph. On other
                                    // elements, it colors only the fragment's text background.
                                    if ( nodeNameLower == "p" || nodeNameLower == "div" )
                                    {
                                        tf.ParagraphBackColor = TranslateXhtmlColorIntoColorFromArgb( attr.Value );
                                    }
                                    else
                                    {
                                        tf.BackgroundColor = TranslateXhtmlColorIntoColorFromArgb( attr.Value );
                                    }
                                }
                                else if ( attr_name == "style" )
                                {
                                    // The style is split on ';' and then ':'. An empty trailing
                                    // part after the last ';' matches no property. A font-size
                                    // value must be a plain integer; "12px" throws and ends the
                                    // translation.
                                    string[] styles = attr.Value.Split(new char[] { ';' });
                                    for ( int i = 0; i < styles.Length; i++ )
                                    {
                                        string[] styleValue = styles[i].Split(new char[] { ':' });
                                        if ( styleValue[0].ToLower( CultureInfo.InvariantCulture ).Trim() == "font-size" )
                                        {
                                            tf.fontSize = TranslateFontSize( Int32.Parse( styleValue[1].Trim(), CultureInfo.InvariantCulture ) );
                                        }
                                        else if ( styleValue[0].ToLower( CultureInfo.InvariantCulture ).Trim() == "font-style" )
                                        {
                                            if ( styleValue[1].ToLower( CultureInfo.InvariantCulture ).Trim() == "normal" )
                                            {
                                                // "font-style: normal" resets the whole font style,
                                                // so it also removes bold and strikeout, not just
                                                // italic. "text-decoration: none" below does the
                                                // same.
                                                tf.fontStyle = FontStyle.Regular;
                                            }
                                        }
                                        else if ( styleValue[0].ToLower( CultureInfo.InvariantCulture ).Trim() == "text-decoration" )
                                        {
                                            if ( styleValue[1].ToLower( CultureInfo.InvariantCulture ).Trim() == "none" )
                                            {
                                                tf.fontStyle = FontStyle.Regular;
                                            }
                                            else if ( styleValue[1].ToLower( CultureInfo.InvariantCulture ).Trim() == "underline" )
                                            {
                                                tf.Underline = true;
                                            }
                                            else if ( styleValue[1].ToLower( CultureInfo.InvariantCulture ).Trim() == "line-through" )
                                            {
                                                tf.fontStyle |= FontStyle.Strikeout;
                                            }
                                        }
                                        else if ( styleValue[0].ToLower( CultureInfo.InvariantCulture ).Trim() == "color" )
                                        {
                                            tf.color = TranslateXhtmlColorIntoColorFromArgb( styleValue[1].ToLower(CultureInfo.InvariantCulture).Trim() );
                                        }
                                    }
                                }
                            }
                            // Children are visited only after this element's fragment is fully
                            // configured, so their fragments start from its final settings.
                            foreach ( XmlNode childNode in node.ChildNodes )
                            {
                                TranslateXmlNodeIntoTextFragment( childNode );
                            }
                        }
                        // Headings and paragraphs end with line breaks added after their content.
                        // Like the check before the children, this test matches any two-letter
                        // name starting with 'h'.
                        if ( nodeNameLower.Length == 2 && nodeNameLower[0] == 'h' )
                        {
                            TextFragment newTF = new TextFragment( tf );
                            newTF.text = "\r" ;
                            _text.AddFragment( newTF );
						}
						else if ( nodeNameLower == "p" ) 
						{
                            TextFragment newTF = new TextFragment( tf );
							newTF.text = "\r";
							_text.AddFragment( newTF );
							newTF = new TextFragment( tf );
							newTF.text = "\r";
							_text.AddFragment( newTF );
						}
						else if ( nodeNameLower == "div") 
						{
                            TextFragment newTF = new TextFragment( tf );
							newTF.text = "\r";
							_text.AddFragment( newTF );
						}
						else
						{
							// Lists
							if ( nodeNameLower == "ol" || nodeNameLower == "ul" )
							{
								// Closing a list needs a line break that leaves the list's
								// formatting. If the last fragment is not "\r", one is added,
								// built from the parent element's fragment when there is one.
								// Otherwise it is built from tf, with its indent and list type
								// reset after it is added. If the last fragment is already "\r",
								// that fragment is retrofitted in the same way.
								if ( _text.TextFragments[ _text.TextFragments.Count - 1].text != "\r" ) 
								{
									if ( previous_xeTag != null ) 
									{
										TextFragment newTF = new TextFragment( previous_xeTag );
										newTF.text = "\r";
										_text.AddFragment( newTF );
									}
									else 
									{
                                        TextFragment newTF = new TextFragment( tf );
										newTF.text = "\r";
										_text.AddFragment( newTF );
										newTF.ListIndent = 0;
										newTF.ListType = TextFragment.HTMLListType.None;
									}
								}
								else
								{
									TextFragment newTF =  _text.TextFragments[ _text.TextFragments.Count - 1 ];
									if ( previous_xeTag != null ) 
									{
										newTF.ListType = previous_xeTag.ListType;
										newTF.ListRenderType = previous_xeTag.ListRenderType;
										newTF.ListIndent = previous_xeTag.ListIndent;
									}
									else
									{
										newTF.ListIndent = 0;
										newTF.ListType = TextFragment.HTMLListType.None;
									}
								}
							}
						}
					}
				}   // end if we're not the PCDATA node
			}   // end if (node != null)
        }   // end TranslateXmlNode( XmlNode node, )

		// Creates a bunch of new fragments with the same attributes as theFrag, by breaking up the text
		// fragment theFrag into its constituent words (sepaerated by spaces) and symbols (, . 'etc). Adds
		// each fragment to tortavioText
		internal void WrapNodeText( string nodeTxt, TortavioText _text, bool RemoveWhiteSpace )
		{
			// Emits one fragment per word and one per delimiter character. Example: with
			// delimiters ' ' and ',', "ab, c" yields "ab", ",", " ", "c". Adjacent delimiters
			// produce no empty word. With no delimiters, the whole text is one fragment, and empty
			// text adds nothing.
			int startIndex = 0;
			int endIndex;
			do
			{
				endIndex = nodeTxt.IndexOfAny( delimiterCharacters , startIndex );
				if ( endIndex > -1 )
				{
                    if (endIndex < (nodeTxt.Length) && (endIndex != startIndex))
				    {
					    // The word before the delimiter is added first, then tf moves to a fresh
					    // fragment with the same id for the delimiter.
					    tf.text = nodeTxt.Substring( startIndex, endIndex - startIndex );
					    _text.AddFragment( tf , RemoveWhiteSpace );
					    tf = new TextFragment( tf );
					    tf.ID = _id;
                    }
                    tf.text = nodeTxt[endIndex].ToString();
					_text.AddFragment( tf , RemoveWhiteSpace );
					// No fresh fragment is started after a trailing delimiter. tf stays the added
					// delimiter fragment, and the final check below adds nothing.
					if ( endIndex < ( nodeTxt.Length - 1 ) )
					{
						tf = new TextFragment( tf );
						tf.ID = _id;
					}
					startIndex = endIndex + 1;
				}
			} while ( endIndex > -1 );
			if ( startIndex != nodeTxt.Length )
			{
				// The tail after the last delimiter reuses the current tf, which has not been
				// added yet.
				tf.text = nodeTxt.Substring( startIndex );
				_text.AddFragment( tf, RemoveWhiteSpace );
			}
		}

		// CSS font sizes to points: helps standards convert into different targets (pixels, etc)
		private static float TranslateFontSize( float htmlSize )
		{
			// Values up to 7 are HTML font sizes 1 to 7 mapped to points. Zero, negatives and
			// anything that rounds outside 1 to 7 give 12. Convert.ToInt32 rounds halves to even,
			// so 2.5 becomes 2 and gives 10. Values above 7 are returned unchanged as point sizes.
			if ( htmlSize <= 7 )
			{
                int nSize = System.Convert.ToInt32(htmlSize);
                switch (nSize)
                {
                    case 1:
				        return 8.0f;
                    case 2:
				        return 10.0f;
                    case 3:
				        return 12.0f;
                    case 4:
				        return 14.0f;
                    case 5:
				        return 18.0f;
                    case 6:
				        return 24.0f;
                    case 7:
				        return 36.0f;
                    default:
				        return 12.0f;
                }
			}
			else
			{
				return htmlSize;
			}
		}

		//		return Color based on name or hex value for #RRGGBB or #RGB
		//		return Color based on rgb() notation using Byte=[00-FF] or Percantage=[0.00% - 100.00%]
		private Color TranslateXhtmlColorIntoColorFromArgb( string xhtmlColor )
		{
			// try hex "#RRGGBB"
			if ( xhtmlColor.StartsWith( "#" ) )
			{
				// Hex, rgb() and named forms are handled in that order. Any parse failure is
				// logged and gives black.
				try
				{
					// parse everything after the number sign, with each digit of "#RGB" doubled
					string hex = xhtmlColor.Substring(1);
					if ( hex.Length == 3 )
					{
						// A three-digit form has each digit doubled. Example: "#f80" becomes
						// "ff8800", which yields red 255, green 136 and blue 0.
						hex = new string( new char[] { hex[0], hex[0], hex[1], hex[1], hex[2], hex[2] } );
					}
					int bgColor = Int32.Parse( hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture );

					// 0x00FF0000 is the mask for byte 2 (the red value)
					byte red = (byte)((bgColor & 0x00FF0000)/0x10000);

					// 0x0000FF00 is the mask for byte 1 (the green value)
					byte green = (byte)((bgColor & 0x0000FF00)/0x100);

					// 0x000000FF is the mask for byte 0 (the blue value)
					byte blue = (byte)(bgColor & 0x000000FF);
					return Color.FromArgb(red,green,blue);
				}
				catch
				{
					errors.Add("Invalid color value. Defaulting to black.");
					return Color.FromArgb(0,0,0);
				}
			}
			// try RGB notation
			else if ( xhtmlColor.StartsWith( "rgb" ) )
			{
				try
				{
					byte red = 0;
					byte blue = 0;
					byte green = 0;
					// rgb notation
					char[] colorSyntax = new char[] { ',', '(', ')' };
					// Splitting on ',', '(' and ')' turns "rgb(255, 50%, 0)" into "rgb", "255", "
					// 50%", " 0" and an empty string, so the components are parts 1 to 3. Missing
					// components stay 0.
					string[] parts = xhtmlColor.Split( colorSyntax );
					string subpart;
					int pi = 1;
					if ( pi < parts.Length )
					{
						if ( parts[pi].IndexOf( '%' ) > -1 )
						{
							subpart = parts[pi].Trim();
							subpart = subpart.Substring( 0, subpart.Length - 1 );
							// A percentage is scaled by 2.55 and truncated. Example: 50% gives
							// 127.5, which becomes 127.
							red = (byte)( ( double.Parse( subpart, CultureInfo.InvariantCulture ) ) * 2.55f );
						}
						else
						{
							red = (byte)( ( double.Parse( parts[pi].Trim(), CultureInfo.InvariantCulture ) ) );
						}
					}
					pi++;
					if ( pi < parts.Length )
					{
						if ( parts[pi].IndexOf( '%' ) > -1 )
						{
							subpart = parts[pi].Trim();
							subpart = subpart.Substring( 0, subpart.Length - 1 );
							green = (byte)( ( double.Parse( subpart, CultureInfo.InvariantCulture ) ) * 2.55f );
						}
						else
						{
							green = (byte)( ( double.Parse( parts[pi].Trim(), CultureInfo.InvariantCulture ) ) );
						}
					}
					pi++;
					if ( pi < parts.Length )
					{
						if ( parts[pi].IndexOf( '%' ) > -1 )
						{
							subpart = parts[pi].Trim();
							subpart = subpart.Substring( 0, subpart.Length - 1 );
							blue = (byte)( ( double.Parse( subpart, CultureInfo.InvariantCulture ) ) * 2.55f );
						}
						else
						{
							blue = (byte)( ( double.Parse( parts[pi].Trim(), CultureInfo.InvariantCulture ) ) );
						}
					}
					return Color.FromArgb( (int) red, (int) green, (int) blue );
				}
				catch
				{
					errors.Add("Invalid color value. Defaulting to black.");
					return Color.FromArgb(0,0,0);
				}
			}
			// try color name
			else
			{
				// Color.FromName returns an all-zero value for an unknown name, which this test
				// treats as not found. Any known name with a nonzero channel is returned directly.
				Color defColor = Color.FromName( xhtmlColor );
				if ( defColor.A > 0 || defColor.B > 0 || defColor.G > 0 || defColor.R > 0 )
				{
					return defColor;
				}
				else 
				{
					// The fallback list matches only lower-cased names. Any other unknown name is
					// logged and gives black.
					xhtmlColor = xhtmlColor.ToLower();
					if ( xhtmlColor == "black" )
					{
						return Color.FromArgb( 0, 0, 0 );
					}
					else if ( xhtmlColor == "silver" )
					{
						return Color.FromArgb( 192, 192, 192 );
					}
					else if ( xhtmlColor == "gray" )
					{
						return Color.FromArgb( 128, 128, 128 );
					}
					else if ( xhtmlColor == "white" )
					{
						return Color.FromArgb( 255, 255, 255 );
					}
					else if ( xhtmlColor == "maroon" )
					{
						return Color.FromArgb( 128, 0, 0 );
					}
					else if ( xhtmlColor == "red" )
					{
						return Color.FromArgb( 255, 0, 0 );
					}
					else if ( xhtmlColor == "purple" )
					{
						return Color.FromArgb( 128, 0, 128 );
					}
					else if ( xhtmlColor == "fuchsia" )
					{
						return Color.FromArgb( 255, 0, 255 );
					}
					else if ( xhtmlColor == "green" )
					{
						return Color.FromArgb( 0, 128, 0 );
					}
					else if ( xhtmlColor == "lime" )
					{
						return Color.FromArgb( 0, 255, 0 );
					}
					else if ( xhtmlColor == "olive" )
					{
						return Color.FromArgb( 128, 128, 0 );
					}
					else if ( xhtmlColor == "yellow" )
					{
						return Color.FromArgb( 255, 255, 0 );
					}
					else if ( xhtmlColor == "navy" )
					{
						return Color.FromArgb( 0, 0, 128 );
					}
					else if ( xhtmlColor == "blue" )
					{
						return Color.FromArgb( 0, 0, 255 );
					}
					else if ( xhtmlColor == "teal" )
					{
						return Color.FromArgb( 0, 128, 128 );
					}
					else if ( xhtmlColor == "aqua" )
					{
						return Color.FromArgb( 0, 255, 255 );
					}
					else if ( xhtmlColor == "orange" )
					{
						return Color.FromArgb( 255, 165, 0 );
					}
					else if ( xhtmlColor == "transparent" )
					{
						return Color.Transparent;
					}
				}
				errors.Add("Invalid color format. Defaulting to black.");
				return Color.FromArgb( 0, 0, 0 );
			}
		}

        #endregion

        #region Private storage repository

        /// <summary>
        /// This is the name of the synthetic wrapper element; the translator uses it to tell
        /// top-level nodes from nested ones.
        /// </summary>
        private const string rootStr = "_Root";
        /// <summary>
        /// Collects messages from loading, translation and color parsing. Errors returns this same
        /// list, not a copy.
        /// </summary>
        private ArrayList errors = new ArrayList();
        public ArrayList Errors
        {
            get
            {
                return errors;
            }
        }

        private XmlTextReader reader;
        /// <summary>
        /// The field is shared by the recursive translator and WrapNodeText. Whichever of them ran
        /// last leaves its fragment here, and later steps build on it.
        /// </summary>
        private TextFragment tf;    // temp placeholder for the current fragment
        /// <summary>
        /// The array stays empty until the main constructor copies the TortavioText's word-wrap
        /// delimiters into it.
        /// </summary>
        private char[] delimiterCharacters = new char[ 0 ];
        /// <summary>
        /// Holds the fragment of every element and text node visited, so children can find their
        /// parent's fragment; it grows for the whole walk.
        /// </summary>
        private List<TextFragment> nodeTextFragments = new List<TextFragment>();
        private TortavioText _text;
        /// <summary>
        /// The counter goes up once per text or CDATA node, and every fragment split from that node
        /// shares the number.
        /// </summary>
        private int _id;
        /// <summary>
        /// The counter gives each sup or sub element a distinct nonzero LevelID, starting at 1.
        /// </summary>
        private int _levelID;
        /// <summary>
        /// The control is passed to each HTMLImage and raises the image-parsing event.
        /// </summary>
        private HTMLLabel htmlLabelCtrl;

        /// <summary>
        /// The flag flips on each nowrap element, so consecutive nowrap elements alternate the
        /// recorded state.
        /// </summary>
        private bool NoWrapToggle;

        #endregion
    }
}
