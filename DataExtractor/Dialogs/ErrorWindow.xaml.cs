/*
 * Shows an exception and its whole inner-exception chain as one rich-text document, with one
 * bordered paragraph per exception, outermost first. Each paragraph lists the error codes,
 * message, full type name and stack trace. The window can also copy the document to the clipboard
 * as plain text and open a link derived from the outermost exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Zenbevel.Exceptions;
using DataExtractor.Properties;

namespace DataExtractor.Dialogs
{
    /// <summary>
    /// Interaction logic for ErrorWindow.xaml
    /// </summary>
    public partial class ErrorWindow
    {
        private readonly Exception TheException;

        public ErrorWindow(Exception exception)
        {
            InitializeComponent();
            TheException = exception;
            var document = new FlowDocument();
            // An exception wrapping one inner exception, for example, yields two paragraphs:
            // outer, then inner.
            foreach (Block block in CreateDescription(exception))
            {
                document.Blocks.Add(block);
            }
            TheErrorMessageTextBox.Document = document;
        }

        public static void ShowException(Exception exception)
        {
            Window window = new ErrorWindow(exception);
            window.ShowDialog();
        }

        private void OkButton_Clicked(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void LinkButton_Clicked(object sender, RoutedEventArgs e)
        {
            // The link comes from the outermost exception only, not from any inner one.
            System.Diagnostics.Process.Start(ExceptionInfo.GetSerLink(TheException));
        }

        private void CopyToClipboardButton_Click(object sender, RoutedEventArgs e)
        {
            // Copies the document as plain text, without the underline or bold formatting.
            Clipboard.SetText(new TextRange(TheErrorMessageTextBox.Document.ContentStart, TheErrorMessageTextBox.Document.ContentEnd).Text);
        }

        private static List<Block> CreateDescription(Exception exception)
        {
            var blocks = new List<Block>();
            for (Exception tmpException = exception; tmpException != null; tmpException = tmpException.InnerException)
            {
                blocks.Add(CreateTopLevelDescription(tmpException));
            }

            return blocks;
        }

        private static Block CreateTopLevelDescription(Exception exception)
        {
            var block = new Paragraph();
            block.Inlines.Add(new Underline(new Bold(new Run(Properties.Resources.ErrorWindowErrorCodeText))));
            block.Inlines.Add(new Run("  "));

            var isFirst = true;
            // Codes are separated by ", " with nothing before the first, e.g. codes "A" and "B"
            // give "A, B"; with no codes, only the label remains.
            foreach (String code in ExceptionInfo.GetCodes(exception))
            {
                if (!isFirst)
                {
                    block.Inlines.Add(new Run(", "));
                }
                isFirst = false;

                block.Inlines.Add(new Run(code));
            }

            block.Inlines.Add(new LineBreak());
            block.Inlines.Add(new LineBreak());
            block.Inlines.Add(new Underline(new Bold(new Run(Properties.Resources.ErrorWindowErrorMessageText))));
            block.Inlines.Add(new Run("  "));
            block.Inlines.Add(new Run(exception.Message));
            block.Inlines.Add(new LineBreak());
            block.Inlines.Add(new LineBreak());

            block.Inlines.Add(new Underline(new Bold(new Run(Properties.Resources.ErrorWindowErrorClassText))));
            block.Inlines.Add(new Run("  "));
            block.Inlines.Add(new Run(exception.GetType().FullName));
            block.Inlines.Add(new LineBreak());
            block.Inlines.Add(new LineBreak());

            block.Inlines.Add(new Underline(new Bold(new Run(Properties.Resources.ErrorWindowStackTraceText))));
            block.Inlines.Add(new LineBreak());
            block.Inlines.Add(new Run(FormatStackTrace(exception.StackTrace)));
            block.Inlines.Add(new LineBreak());

            // The opaque gray bottom border separates consecutive exceptions in the chain.
            block.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 128, 128, 128));
            block.BorderThickness = new Thickness(0, 0, 0, 1);
            block.Margin = new Thickness(0);
            block.Padding = new Thickness(8, 8, 0, 0);
            return block;
        }

        private static String FormatStackTrace(String stackTrace)
        {
            // An exception that was never thrown has no stack trace, so its section shows empty.
            if (stackTrace == null)
            {
                return "";
            }

            // Windows line endings are normalized first so that splitting on '\n' leaves no
            // trailing '\r' on any line.
            stackTrace = stackTrace.Replace("\r\n", "\n");
            var splitted = stackTrace.Split('\n');
            // Split always returns at least one element; a trace starting with a line break has an
            // empty first element, which is dropped, e.g. "\r\n at A\r\n at B" becomes " at A\n at
            // B".
            if (splitted.Length > 0 && String.IsNullOrEmpty(splitted[0]))
            {
                return String.Join("\n", splitted.Skip(1));
            }

            return String.Join("\n", splitted);
        }
    }
}
