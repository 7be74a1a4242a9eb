/*
 * A TextBlock that renders b, i and a markup from its RawText dependency property. Each change
 * wraps the text in a root element, parses it as XML and walks the nodes recursively. A
 * per-element copy of TextProperties lets formatting nest without leaking to siblings. Each piece
 * of text becomes a Run, or a Run inside a Hyperlink for links. Text that fails to parse is shown
 * plainly with the tags removed by a regex, and clicking a link opens its URI through the shell.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Xml.Linq;

using GartaDex;

namespace TalbeTia.UI.Controls {
    [System.Reflection.Obfuscation(Exclude = true)]
	public class FormattedTextBlock : TextBlock
	{
		private const string BoldElementName = "b";
		private const string ItalicElementName = "i";
		private const string HyperlinkElementName = "a";
		/// <summary>
		/// A single root lets text with several top-level elements, or bare text around them, parse
		/// as one document.
		/// </summary>
		private const string RootTag = "<formattedText>{0}</formattedText>";
		private const string TagReplacementPattern = "(<b>)|(<B>)|(</b>)|(</B>)|(<i>)|(<I>)|(</i>)|(</I>)|(<a href=\".+ \">)|(</a>)";

		public string RawText
		{
			get;
			set;
		}

		/// <summary>
		/// Every change rebuilds the inlines through FormattedTextChanged; the empty-string default
		/// shows nothing.
		/// </summary>
		public static readonly DependencyProperty RawTextProperty =
			DependencyProperty.Register("RawText", typeof(string), typeof(FormattedTextBlock), new UIPropertyMetadata(string.Empty, FormattedTextChanged));

		public FormattedTextBlock()
		{
			Focusable = false;
		}

		private static void FormattedTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
            var text = e.NewValue as string;

            if (sender is FormattedTextBlock control)
			{
				control.SetFormattedText(text);
			}
		}

		public void SetFormattedText(string text)
		{
			// Null or whitespace text clears the previous content and shows nothing.
			Inlines.Clear();
			if (string.IsNullOrWhiteSpace(text))
			{
				return;
			}

			//parse the text into runs
			try
			{
				Inlines.Clear();
				var root = XDocument.Parse(string.Format(RootTag, text));
				FormatNodes(root.Root.FirstNode, new TextProperties());
			}
			catch
			{
				//error parsing formatted text into xml, just strip out the tags and display
				text = new Regex(TagReplacementPattern).Replace(text, string.Empty);

				Inlines.Add(new Run(text));
			}
		}

		private void FormatNodes(XNode node, TextProperties textProperties)
		{
			while (node != null)
			{
				FormatNode(node, textProperties);

				node = node.NextNode;
			}
		}

		private void FormatNode(XNode node, TextProperties textProperties)
		{
			var element = node as XElement;
			if (element != null)
			{
				// Copying per element keeps formatting scoped: in "<b>x</b>y", "y" keeps the
				// parent's non-bold properties.
				var childElementInfo = textProperties.ShallowCopy();

				FormatElement(node, childElementInfo);
			}
			else
			{
				var textNode = node as XText;
				if (textNode != null)
				{
					// Text nodes reuse the current properties object; only Text changes, and the
					// Run is built immediately.
					textProperties.Text = textNode.Value;
					AddRun(textProperties);
				}
			}
		}

		private void FormatElement(XNode node, TextProperties textProperties)
		{
			var element = node as XElement;

			if (element == null)
			{
				return;
			}

			// Names are lower-cased, so <B> and <b> both count; unknown elements add no formatting
			// but pass inherited formatting on.
			var elementName = element.Name.ToString().ToLower();

			//check for formatting elements
			if (elementName == BoldElementName)
			{
				textProperties.IsBold = true;
			}
			else if (elementName == ItalicElementName)
			{
				textProperties.IsItalic = true;
			}
			else if (elementName == HyperlinkElementName)
			{
				textProperties.IsHyperlink = true;
				// A missing href leaves the URL null.
				textProperties.HyperlinkUrl = element.Attribute("href")?.Value;
			}

			// Content that includes child elements, as in <b>x<i>y</i></b>, is walked node by node
			// so both the text and the children render; text-only elements use Value.
			if (element.HasElements)
			{
				FormatNodes(element.FirstNode, textProperties);
			}
			else
			{
				textProperties.Text = element.Value;
				AddRun(textProperties);
			}
		}

		private void AddRun(TextProperties textProperties)
		{
			var run = new Run(textProperties.Text)
			{
				FontWeight = textProperties.IsBold ? FontWeights.Bold : FontWeights.Normal,
				FontStyle = textProperties.IsItalic ? FontStyles.Italic : FontStyles.Normal,
			};

			if (textProperties.IsHyperlink)
			{
				//check for no text
				if (string.IsNullOrEmpty(textProperties.Text))
				{
					//make the link be the text
					run.Text = textProperties.HyperlinkUrl;
				}

				var hyperlink = new Hyperlink(run);

				try
				{
					// UriBuilder adds the http scheme to a bare host name. A malformed URL is
					// logged, and the link is then shown without a NavigateUri.
					var uri = new System.UriBuilder(textProperties.HyperlinkUrl);
					hyperlink.NavigateUri = uri.Uri;
				}
				catch (System.UriFormatException exc)
				{
					JetLogger.Instance.Log(() => "URL: " + textProperties.HyperlinkUrl + " caused exception: " + exc.Message);
				}

				hyperlink.RequestNavigate += UrlClick;

				Inlines.Add(hyperlink);
			}
			else
			{
				Inlines.Add(run);
			}
		}

		private void UrlClick(object sender, RequestNavigateEventArgs e)
		{
			try
			{
				var startInfo = new System.Diagnostics.ProcessStartInfo(e.Uri.ToString());
				// Shell execution hands the URI to the system's default handler; a Win32Exception
				// from launching is logged.
				startInfo.UseShellExecute = true;
				System.Diagnostics.Process.Start(startInfo);
			}
			catch (System.ComponentModel.Win32Exception exc)
			{
				JetLogger.Instance.Log(exc);
			}
		}

		private class TextProperties
		{
			public string Text
			{
				get;
				set;
			}

			public bool IsItalic
			{
				get;
				set;
			}

			public bool IsBold
			{
				get;
				set;
			}

			public bool IsHyperlink
			{
				get;
				set;
			}

			public string HyperlinkUrl
			{
				get;
				set;
			}

			public TextProperties ShallowCopy()
			{
				// Copies all five properties; the strings are shared, but strings are immutable.
				return this.MemberwiseClone() as TextProperties;
			}
		}
	}
}
