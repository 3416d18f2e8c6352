/*
 * Gives each wizard page its own view of the shared MainWizardControllerImpl, tied to one page
 * name. Every member first asks the shared controller for the current page name and forwards the
 * call only when it matches. Otherwise setters and actions do nothing, and the CanGoBack and
 * CanGoNext getters report false. So a page that is not on screen cannot change the buttons,
 * navigate or show a critical error through its controller.
 */
using System;

namespace DataExtractor.MainWizard
{
    /// <summary>
    /// Page specific controller - class that pages uses to proxy the state to the main window
    /// </summary>
    public class SpecificPageController : MainWizardController
    {
        MainWizardControllerImpl TheController;
        /// <summary>
        /// Compared by exact string equality with the switcher's current page name. If a page is
        /// created with a name the switcher does not report, every call it makes is ignored.
        /// </summary>
        string ThePageName;

        public SpecificPageController( MainWizardControllerImpl controller, string pageName )
        {
            TheController = controller;
            ThePageName = pageName;
        }

        public virtual void DisplayCriticalError( Exception e )
        {
            if ( TheController.GetCurrentPageName() != ThePageName )
                return;
            TheController.DisplayCriticalError( e );
        }

        public virtual void SetNextText( string text = null )
        {
            if ( TheController.GetCurrentPageName() != ThePageName )
                return;
            TheController.SetNextText( text );
        }

        public virtual void SetCancelText( string text = null )
        {
            if ( TheController.GetCurrentPageName() != ThePageName )
                return;
            TheController.SetCancelText( text );
        }

        public virtual void SetNextDefault( bool flag )
        {
            if ( TheController.GetCurrentPageName() != ThePageName )
                return;
            TheController.SetNextDefault( flag );
        }

        public virtual void GoBack()
        {
            if ( TheController.GetCurrentPageName() != ThePageName )
                return;
            TheController.GoBack();
        }

        public virtual void GoNextForce()
        {
            if ( TheController.GetCurrentPageName() != ThePageName )
                return;
            TheController.GoNextForce();
        }

        public virtual void GoNext( bool forceFlag = false )
        {
            if ( TheController.GetCurrentPageName() != ThePageName )
                return;
            // The force flag is passed through, so GoNextForce and GoNext(true) behave alike once
            // the page check passes.
            TheController.GoNext( forceFlag );
        }

        public virtual bool CanGoBack
        {
            get
            {
                // Reporting false for a hidden page keeps it from seeing Back as available.
                if ( TheController.GetCurrentPageName() != ThePageName )
                    return false;
                return TheController.CanGoBack;
            }
            set
            {
                if ( TheController.GetCurrentPageName() != ThePageName )
                    return;
                TheController.CanGoBack = value;
            }
        }

        public virtual bool CanGoNext
        {
            get
            {
                if ( TheController.GetCurrentPageName() != ThePageName )
                    return false;
                return TheController.CanGoNext;
            }
            set
            {
                if ( TheController.GetCurrentPageName() != ThePageName )
                    return;
                TheController.CanGoNext = value;
            }
        }
    }
}
