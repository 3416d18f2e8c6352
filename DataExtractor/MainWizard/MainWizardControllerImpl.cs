/*
 * Drives the wizard's page navigation: a stack of visited page names records the path, and GoNext
 * picks the next page by comparing the stack depth with fixed positions chosen from the model's
 * ABR flag, finding way, database selection way and extraction way. GoBack pops the stack and
 * reshows the previous page. Page changes go through the page switcher, and only a successful
 * forward switch is pushed onto the stack. After each move the controller raises
 * HighlightNavigationItem and StateChanged so the hosting window can refresh. Button text, the
 * default button and the CanGoNext and CanGoBack flags are pushed out through the remaining
 * events.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using DataExtractor.Dialogs;
using System.Collections;
using Zenbevel.Wcf;
using DataExtractor.Properties;
using Zenbevel.Sharepoint.Client;

namespace DataExtractor.MainWizard
{
    /// <summary>
    /// The main wizard controller implementation
    /// </summary>
    public class MainWizardControllerImpl : MainWizardController
    {
        /// <summary>
        /// The text-changing events carry a TextEventArg with the new text,
        /// NextButtonDefaultStateChanging carries a FlagEventArg, and StateChanged carries no data.
        /// </summary>
        public event EventHandler StateChanged;
        public event EventHandler NextTextChanging;
        public event EventHandler CancelTextChanging;
        public event EventHandler HighlightNavigationItem;
        public event EventHandler NextButtonDefaultStateChanging;

        MainWizardModel TheModel;
        MainWizardPageSwitcher ThePageSwitcher;

        /// <summary>
        /// Names of the pages visited in order, with the shown page on top. Its Count is the
        /// position that GoNext matches against, so a page counts as passed only once it has been
        /// pushed.
        /// </summary>
        Stack<string> ThePageStack = new Stack<string>();
        /// <summary>
        /// Flags set by pages through CanGoNext and CanGoBack. CanGoBack also requires more than
        /// one page on the stack.
        /// </summary>
        bool CanGoNextFlag = true;
        bool CanGoBackFlag = true;

        public MainWizardControllerImpl( MainWizardModel model, MainWizardPageSwitcher pageSwitcher )
        {
            TheModel = model;
            ThePageSwitcher = pageSwitcher;
        }

        /// <summary>
        /// SpecificPageController uses this to decide whether a page's calls are forwarded.
        /// </summary>
        public string GetCurrentPageName()
        {
            return ThePageSwitcher.GetCurrentPageName();
        }

        /// <summary>
        /// Display the critical (unrecoverable) error
        /// </summary>
        /// <param name="e">The exception</param>
        public virtual void DisplayCriticalError( Exception e )
        {
            ErrorWindow.ShowException( e );
        }

        /// <summary>
        /// Set the next button text
        /// </summary>
        /// <param name="text">The new text or NULL to reset</param>
        public virtual void SetNextText( string text = null )
        {
            // A null text restores the default caption from the resources, so a page can undo its
            // own caption by calling with no argument.
            if ( text == null )
                text = Resources.CommonNextText;
            NextTextChanging.Invoke( this, new TextEventArg( text ) );
        }

        /// <summary>
        /// Set the cancel button text
        /// </summary>
        /// <param name="text">The new text or NULL to reset</param>
        public virtual void SetCancelText( string text = null )
        {
            if ( text == null )
                text = Resources.CommonCancelText;
            CancelTextChanging.Invoke( this, new TextEventArg( text ) );
        }

        /// <summary>
        /// Sry what the next button is default
        /// </summary>
        /// <param name="flag">If set then the next button is the default one</param>
        public virtual void SetNextDefault( bool flag )
        {
            NextButtonDefaultStateChanging.Invoke( this, new FlagEventArg( flag ) );
        }

        /// <summary>
        /// Go to the previous page 
        /// </summary>
        public virtual void GoBack()
        {
            // CanGoBack requires at least two stacked pages, so after the current page is popped,
            // Peek still finds the previous one. Example: the stack [A, B, C] pops C and shows B.
            if ( CanGoBack )
            {
                ThePageStack.Pop();
                string pageName = ThePageStack.Peek();
                // Going back passes false for both flags, unlike the forward switch in
                // SwitchToNextPage. Nothing is pushed because B is already on the stack.
                ThePageSwitcher.SwitchToPage( pageName, false, false );
                HighlightNavigationItem( this, new TextEventArg( ThePageSwitcher.GetSelectedPage().NavItemName() ) );
            }
            // always calling state changed event even if CanGoBack == false
            // reason: try to delete the only remaining local db. the GoBack shoud be called to clear the "delete" button
            StateChanged( this, EventArgs.Empty );
        }

        /// <summary>
        /// Go to the next page forced (even if not possible)
        /// </summary>
        public virtual void GoNextForce()
        {
            GoNext( true );
        }

        /// <summary>
        /// Go to the next page
        /// </summary>
        /// <param name="forceFlag">If set then the controller tries to go to the next page even if it is not possible</param>
        public virtual void GoNext( bool forceFlag = false )
        {
            // Each TryToSwitchToPageWithNumber call switches only when the stack depth equals its
            // number, so at most one call in this chain fires and the order of the checks does not
            // change the result. With an empty stack the agent address page is shown first.
            if ( !TryToSwitchToPageWithNumber( 0, "PageSpecifyAgentAddress", forceFlag ) )
            {
                // When the ABR way is off, the document container page is never tried and every
                // later position shifts down by one. Example: with ABR on, the vault page needs
                // depth 2; with ABR off it needs 2 + (-1) = 1, so it follows directly after the
                // agent address page.
                int nModifier = 0;
                if ( !TheModel.IsABRWayEnabled )
                    nModifier -= 1;
                if ( !TheModel.IsABRWayEnabled || !TryToSwitchToPageWithNumber( 1 + nModifier, "PageSelectDocumentContainer", forceFlag ) )
                {
                    // The ByDocumentContainer path after the container page runs: vault, backup,
                    // instance, data to recover and extraction way. Position 7 shows the live farm
                    // or target folder page depending on the extraction way, and positions 8 and 9
                    // show the progress page.
                    if ( TheModel.FindingWay == MainWizardModel.DatabaseFindingWay.ByDocumentContainer )
                    {
                        // first screen + number of ABR modifiers, see above
                        if ( !TryToSwitchToPageWithNumber( 2 + nModifier, "PageSpecifyVault", forceFlag ) )
                        {
                            if ( !TryToSwitchToPageWithNumber( 3 + nModifier, "PageSelectBackup", forceFlag ) )
                            {
                                if ( !TryToSwitchToPageWithNumber( 4 + nModifier, "PageSelectInstance", forceFlag ) )
                                    if ( !TryToSwitchToPageWithNumber( 5 + nModifier, "PageSelectDataToRecover", forceFlag ) )
                                        if ( !TryToSwitchToPageWithNumber( 6 + nModifier, "PageSpecifyDataExtractionWay", forceFlag ) )
                                            if ( !TryToSwitchToPageWithNumber( 8 + nModifier, "PageExtractionProgress", forceFlag ) )
                                                if ( !TryToSwitchToPageWithNumber( 9 + nModifier, "PageExtractionProgress", forceFlag ) )
                                                    if ( TheModel.ExtractionWay == MainWizardModel.DataExtractionWay.ToLiveSite )
                                                        TryToSwitchToPageWithNumber( 7 + nModifier, "PageSelectLiveFarm", forceFlag );
                                                    else
                                                        TryToSwitchToPageWithNumber( 7 + nModifier, "PageSelectTargetFolder", forceFlag );
                            }
                        }
                    }
                    else // DatabaseFindingWay.ByKnownDatabase
                    {
                        // The ByKnownDatabase path runs: position 2 asks how the database is
                        // chosen, and position 3 shows the local, remote or files database page
                        // for that choice. Then come data to recover at 4, extraction way at 5,
                        // the live farm or target folder page at 6, and progress at 7 or 8.
                        if ( !TryToSwitchToPageWithNumber( 2 + nModifier, "PageSpecifyDatabaseSelectionWay", forceFlag ) )
                            if ( TheModel.GetDatabaseSelectionWay() == MainWizardModel.DatabaseSelectionWay.LocalDB )
                            {
                                if ( !TryToSwitchToPageWithNumber( 3 + nModifier, "PageSelectLocalDatabase", forceFlag ) )
                                    if ( !TryToSwitchToPageWithNumber( 4 + nModifier, "PageSelectDataToRecover", forceFlag ) )
                                        if ( !TryToSwitchToPageWithNumber( 5 + nModifier, "PageSpecifyDataExtractionWay", forceFlag ) )
                                            if ( !TryToSwitchToPageWithNumber( 7 + nModifier, "PageExtractionProgress", forceFlag ) )
                                                if ( !TryToSwitchToPageWithNumber( 8 + nModifier, "PageExtractionProgress", forceFlag ) )
                                                    if ( TheModel.ExtractionWay == MainWizardModel.DataExtractionWay.ToLiveSite )
                                                        TryToSwitchToPageWithNumber( 6 + nModifier, "PageSelectLiveFarm", forceFlag );
                                                    else
                                                        TryToSwitchToPageWithNumber( 6 + nModifier, "PageSelectTargetFolder", forceFlag );
                            }
                            else if ( TheModel.GetDatabaseSelectionWay() == MainWizardModel.DatabaseSelectionWay.RemoteDB )
                            {
                                if ( !TryToSwitchToPageWithNumber( 3 + nModifier, "PageSelectRemoteDatabase", forceFlag ) )
                                    if ( !TryToSwitchToPageWithNumber( 4 + nModifier, "PageSelectDataToRecover", forceFlag ) )
                                        if ( !TryToSwitchToPageWithNumber( 5 + nModifier, "PageSpecifyDataExtractionWay", forceFlag ) )
                                            if ( !TryToSwitchToPageWithNumber( 7 + nModifier, "PageExtractionProgress", forceFlag ) )
                                                if ( !TryToSwitchToPageWithNumber( 8 + nModifier, "PageExtractionProgress", forceFlag ) )
                                                    if ( TheModel.ExtractionWay == MainWizardModel.DataExtractionWay.ToLiveSite )
                                                        TryToSwitchToPageWithNumber( 6 + nModifier, "PageSelectLiveFarm", forceFlag );
                                                    else
                                                        TryToSwitchToPageWithNumber( 6 + nModifier, "PageSelectTargetFolder", forceFlag );
                            }
                            else if ( TheModel.GetDatabaseSelectionWay() == MainWizardModel.DatabaseSelectionWay.FilesDB )
                            {
                                if ( !TryToSwitchToPageWithNumber( 3 + nModifier, "PageSelectFilesDatabase", forceFlag ) )
                                    if ( !TryToSwitchToPageWithNumber( 4 + nModifier, "PageSelectDataToRecover", forceFlag ) )
                                        if ( !TryToSwitchToPageWithNumber( 5 + nModifier, "PageSpecifyDataExtractionWay", forceFlag ) )
                                            if ( !TryToSwitchToPageWithNumber( 7 + nModifier, "PageExtractionProgress", forceFlag ) )
                                                if ( !TryToSwitchToPageWithNumber( 8 + nModifier, "PageExtractionProgress", forceFlag ) )
                                                    if ( TheModel.ExtractionWay == MainWizardModel.DataExtractionWay.ToLiveSite )
                                                        TryToSwitchToPageWithNumber( 6 + nModifier, "PageSelectLiveFarm", forceFlag );
                                                    else
                                                        TryToSwitchToPageWithNumber( 6 + nModifier, "PageSelectTargetFolder", forceFlag );
                            }
                            else if ( TheModel.GetDatabaseSelectionWay() == MainWizardModel.DatabaseSelectionWay.LiveFarm )
                            {
                                // The live farm selection has no separate database page, so every
                                // step here sits one position earlier than in the other selection
                                // ways, e.g. data to recover at 3 instead of 4.
                                if ( !TryToSwitchToPageWithNumber( 3 + nModifier, "PageSelectDataToRecover", forceFlag ) )
                                    if ( !TryToSwitchToPageWithNumber( 4 + nModifier, "PageSpecifyDataExtractionWay", forceFlag ) )
                                        if ( !TryToSwitchToPageWithNumber( 6 + nModifier, "PageExtractionProgress", forceFlag ) )
                                            if ( !TryToSwitchToPageWithNumber( 7 + nModifier, "PageExtractionProgress", forceFlag ) )
                                                if ( TheModel.ExtractionWay == MainWizardModel.DataExtractionWay.ToLiveSite )
                                                    TryToSwitchToPageWithNumber( 5 + nModifier, "PageSelectLiveFarm", forceFlag );
                                                else
                                                    TryToSwitchToPageWithNumber( 5 + nModifier, "PageSelectTargetFolder", forceFlag );
                            }
                    }
                }
            }
            // Raised after every GoNext call, including when the depth matched no position and no
            // page changed.
            StateChanged( this, EventArgs.Empty );
        }

        /// <summary>
        /// CanGoBack state
        /// </summary>
        public virtual bool CanGoBack
        {
            // Back is allowed only when there is a previous page to return to and the current page
            // has not disabled it.
            get { return ThePageStack.Count > 1 && CanGoBackFlag; }
            set
            {
                // Setting the flag raises StateChanged so the window can refresh the Back button;
                // CanGoNext does the same for Next.
                CanGoBackFlag = value;
                StateChanged( this, EventArgs.Empty );
            }
        }

        /// <summary>
        /// CanGoNext state
        /// </summary>
        public virtual bool CanGoNext
        {
            get { return CanGoNextFlag; }
            set
            {
                CanGoNextFlag = value;
                StateChanged( this, EventArgs.Empty );
            }
        }

        //===========================================================
        // Local functions
        //===========================================================
        // pageName - the name of the page (see used to switch Pages' class.PageName)
        private void SwitchToNextPage( string pageName, bool forceFlag )
        {
            // NOTE: ThePageSwitcher.SwitchToPage() also executes "page.OnActivate()" 
            if ( ThePageSwitcher.SwitchToPage( pageName, true, !forceFlag ) )
                ThePageStack.Push( pageName );
        }

        /// <summary>
        /// Switches to pageName only when the stack depth equals number. It returns true whenever
        /// the depth matched, even if the switcher refused the page and nothing was pushed. In that
        /// case GoNext stops here, and the depth stays the same for the next attempt.
        /// </summary>
        private bool TryToSwitchToPageWithNumber( int number, string pageName, bool forceFlag )
        {
            if ( ThePageStack.Count == number )
            {
                SwitchToNextPage( pageName, forceFlag );
                // Highlights the navigation item of whatever page the switcher now reports as
                // selected, so the highlight follows the switcher rather than pageName.
                HighlightNavigationItem( this, new TextEventArg( ThePageSwitcher.GetSelectedPage().NavItemName() ) );
                return true;
            }
            return false;
        }
    }
}
