/*
 * Builds a colored log of extraction progress as one FlowDocument holding a single paragraph. Each
 * Add method appends a text run followed by a line break: green for success, red for skipped items
 * and partial success, brown for errors and warnings, and plain otherwise.
 * FormatExtractionProgress returns the same live document, so runs added later show up in it.
 * AddHyperlink appends two links: one saves the document text to a file chosen in a dialog, the
 * other opens the stored folder path in Explorer.
 */
using System;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows;
using System.Diagnostics;
using System.IO;
using DataExtractor.Dialogs;
using DataExtractor.Properties;

namespace DataExtractor.MainWizard
{
    public class MainWizardExtractionProgressFormatter
    {
        /// <summary>
        /// Created once per formatter and never replaced. The constructor adds TheParagraph as its
        /// only block, so every Add method writes into that paragraph.
        /// </summary>
        FlowDocument TheDocument = new FlowDocument();
        Paragraph TheParagraph = new Paragraph();

        public MainWizardExtractionProgressFormatter()
        {
            TheDocument.Blocks.Add( TheParagraph );
        }

        public FlowDocument FormatExtractionProgress()
        {
            return TheDocument;
        }

        public void AddExtractingItem( string item )
        {
            // Item names are wrapped in single quotes. In-progress lines end with an ellipsis,
            // finished ones with a period.
            AddNormalLine( Resources.ProgressFormatterExtractingText + " '" + item + "'..." );
        }

        public void AddExtractedItem( string item )
        {
            AddColoredLine( Resources.ProgressFormatterExtractedText + " '" + item + "'.", Brushes.Green );
        }

        public void AddSkippedItem( string item )
        {
            AddColoredLine( Resources.ProgressFormatterSkippedText + " '" + item + "'.", Brushes.Red );
        }

        public void AddImportingToSite( string item )
        {
            AddNormalLine( Resources.ProgressFormatterImportToSiteText + " '" + item + "'..." );
        }

        public void AddScanningForAttachments( string path )
        {
            AddNormalLine( Resources.ProgressFormatterScanningForAttachementText + " '" + path + "'..." );
        }

        public void AddFoundAttachment( string item )
        {
            AddNormalLine( Resources.ProgressFormatterFoundAttachementText + " '" + item + "'" );
        }

        public void AddAllOk()
        {
            AddColoredLine( Resources.ProgressFormatterSuccessText, Brushes.Green );
        }

        public void AddMessageForSkippedItems()
        {
            AddColoredLine( Resources.ProgressFormatterPartialSuccessText, Brushes.Red );
        }

        public void AddError()
        {
            AddColoredLine( Resources.ProgressFormatterExtractionFailedErrorText, Brushes.Brown );
        }

        public void AddDone()
        {
            AddColoredLine( Resources.ProgressFormatterDoneText, Brushes.Green );
            // AddColoredLine has already ended the line, so this second break leaves an empty line
            // after the done message.
            AddLineBreak();
        }

        public void AddWarning( string text )
        {
            AddColoredLine( Resources.ProgressFormatterWarningText + text, Brushes.Brown );
        }

        public void AddLineBreak()
        {
            TheParagraph.Inlines.Add( new LineBreak() );
        }

        /// <summary>
        /// Holds only the path from the most recent AddHyperlink call, and every show-folder link
        /// reads it at click time.
        /// </summary>
        string TheOnlyOneLink = "";
        public void AddHyperlink( string link )
        {
            TheOnlyOneLink = link;
            Hyperlink hyperlink = new Hyperlink( new Run( Resources.ProgressFormatterShowFolderLink ) );
            hyperlink.Click += new RoutedEventHandler( HyperlinkClicked );

            Hyperlink hyperlinkSave = new Hyperlink( new Run( Resources.ProgressFormatterSaveLogLink ) );
            hyperlinkSave.Click += new RoutedEventHandler( SaveFileLinkClicked );

            TheParagraph.Inlines.Add( hyperlinkSave );
            // Two tab characters separate the save-log link from the show-folder link on the same
            // line.
            TheParagraph.Inlines.Add( new Run( "\t\t" ) );
            TheParagraph.Inlines.Add( hyperlink );
        }

        //===========================================================
        // Private members
        //===========================================================
        void HyperlinkClicked( object sender, System.Windows.RoutedEventArgs e )
        {
            // Starts explorer.exe directly with the quoted folder as its argument. Any exception
            // from starting it is shown in the error window instead of leaving the click handler.
            ProcessStartInfo explorerStartInfo = new ProcessStartInfo();
            explorerStartInfo.FileName = "explorer.exe";
            // The folder path is quoted, so commas and spaces in it stay part of the path.
            explorerStartInfo.Arguments = "\"" + TheOnlyOneLink + "\"";
            explorerStartInfo.UseShellExecute = false;
            explorerStartInfo.RedirectStandardOutput = true;
            explorerStartInfo.RedirectStandardError = true;
            explorerStartInfo.Verb = "runas";
            try
            {
                Process.Start( explorerStartInfo );
            }
            catch ( Exception ex )
            {
                ErrorWindow.ShowException( ex );
            }
        }

        void SaveFileLinkClicked( object sender, System.Windows.RoutedEventArgs e )
        {
            System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            // Suggests the name log, and DefaultExt adds .txt when the user types a name without
            // an extension.
            saveFileDialog.FileName = "log";
            saveFileDialog.DefaultExt = "txt";
            saveFileDialog.Filter = "(.txt)|*.txt";
            if ( saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK )
            {
                // Takes the plain text of the whole document, which includes the captions of the
                // two links as well as the log lines.
                TextRange textRange = new TextRange( TheDocument.ContentStart, TheDocument.ContentEnd );
                File.WriteAllText( saveFileDialog.FileName, RemoveLastLine( textRange.Text ) );
            }
        }

        private void AddColoredLine( string text, Brush brush )
        {
            Run run = new Run( text );
            run.Foreground = brush;
            TheParagraph.Inlines.Add( run );
            AddLineBreak();
        }

        private void AddNormalLine( string text )
        {
            TheParagraph.Inlines.Add( new Run( text ) );
            AddLineBreak();
        }

        private string RemoveLastLine( string text )
        {
            return text;
        }
    }
}
