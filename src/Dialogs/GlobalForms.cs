/*
 * Keeps one instance of each dialog in static fields and hands it out through properties. Each
 * property builds its form on first read and builds it again after that form has been disposed.
 * Every such getter runs its body through onUiThread, so the form is built on the main window's
 * thread even when a background thread asks, once MainApplicationUIFrm has been set. The Recreate
 * methods and NewAccountSetup assign new forms directly, without that marshalling, so they build
 * forms on whatever thread calls them. The replaced form is then no longer returned by any getter.
 */
using System;
using Welveno.Dialogs.AddFaxCredit;
using Welveno.Dialogs.CreateNewAccount;
using Welveno.Dialogs.SendFax;
using Welveno.Preferences;

namespace Welveno.Dialogs
{
    /// <summary>
    /// The one instance of each task form. A form is made when first read, and made again once
    /// it has been disposed (SendFaxForm disposes itself on Cancel and Back).
    /// </summary>
    public static class GlobalForms
    {
        /// <summary>
        /// The main window has no lazy getter. While it is null, onUiThread runs its body on the
        /// calling thread.
        /// </summary>
        private static MainApplicationUI mainApplicationUIFrm;
        private static SetupNewAccountForm setupAccountFrm;
        private static SelectFilesToFaxPage selectFilesToFaxFrm;
        private static FaxInfoForm faxInfoFrm;
        private static SendFaxForm sendFaxFrm;
        private static AddFaxItCreditForm addFaxItCreditFrm;
        private static PreferencesForm preferencesFrm;
        private static ViewMyFaxesForm viewMyFaxesFrm;
        private static ChangePasswordForm changePasswordFrm;
        private static TermsAndConditionsForm termsAndConditionsFrm;
        private static SupportedFilesForm supportedFilesFrm;

        /// <summary>
        /// Set from outside rather than built here. onUiThread, NewAccountSetup and other dialogs
        /// read it.
        /// </summary>
        public static MainApplicationUI MainApplicationUIFrm
        {
            get { return mainApplicationUIFrm; }
            set { mainApplicationUIFrm = value; }
        }

        public static SetupNewAccountForm SetupAccountFrm
        {
            get
            {
                return onUiThread(() =>
                {
                    // A form that was closed rather than hidden is disposed, and showing it again
                    // would throw ObjectDisposedException, so a disposed form is replaced. The
                    // same rule applies in every getter below.
                    if (setupAccountFrm == null || setupAccountFrm.IsDisposed)
                        setupAccountFrm = new SetupNewAccountForm();
                    return setupAccountFrm;
                });
            }
        }

        public static SelectFilesToFaxPage SelectFilesToFaxFrm
        {
            get
            {
                return onUiThread(() =>
                {
                    if (selectFilesToFaxFrm == null || selectFilesToFaxFrm.IsDisposed)
                        selectFilesToFaxFrm = new SelectFilesToFaxPage();
                    return selectFilesToFaxFrm;
                });
            }
        }

        public static FaxInfoForm FaxInfoFrm
        {
            get
            {
                return onUiThread(() =>
                {
                    if (faxInfoFrm == null || faxInfoFrm.IsDisposed)
                        faxInfoFrm = new FaxInfoForm();
                    return faxInfoFrm;
                });
            }
        }

        public static SendFaxForm SendFaxFrm
        {
            get
            {
                return onUiThread(() =>
                {
                    if (sendFaxFrm == null || sendFaxFrm.IsDisposed)
                        sendFaxFrm = new SendFaxForm();
                    return sendFaxFrm;
                });
            }
        }

        public static AddFaxItCreditForm AddFaxItCreditFrm
        {
            get
            {
                return onUiThread(() =>
                {
                    if (addFaxItCreditFrm == null || addFaxItCreditFrm.IsDisposed)
                        addFaxItCreditFrm = new AddFaxItCreditForm();
                    return addFaxItCreditFrm;
                });
            }
        }

        public static PreferencesForm PreferencesFrm
        {
            get
            {
                return onUiThread(() =>
                {
                    if (preferencesFrm == null || preferencesFrm.IsDisposed)
                        preferencesFrm = new PreferencesForm();
                    return preferencesFrm;
                });
            }
        }

        public static ViewMyFaxesForm ViewMyFaxesFrm
        {
            get
            {
                return onUiThread(() =>
                {
                    if (viewMyFaxesFrm == null || viewMyFaxesFrm.IsDisposed)
                        viewMyFaxesFrm = new ViewMyFaxesForm();
                    return viewMyFaxesFrm;
                });
            }
        }

        public static ChangePasswordForm ChangePasswordFrm
        {
            get
            {
                return onUiThread(() =>
                {
                    if (changePasswordFrm == null || changePasswordFrm.IsDisposed)
                        changePasswordFrm = new ChangePasswordForm();
                    return changePasswordFrm;
                });
            }
        }

        public static TermsAndConditionsForm TermsAndConditionsFrm
        {
            get
            {
                return onUiThread(() =>
                {
                    if (termsAndConditionsFrm == null || termsAndConditionsFrm.IsDisposed)
                        termsAndConditionsFrm = new TermsAndConditionsForm();
                    return termsAndConditionsFrm;
                });
            }
        }

        public static SupportedFilesForm SupportedFilesFrm
        {
            get
            {
                return onUiThread(() =>
                {
                    if (supportedFilesFrm == null || supportedFilesFrm.IsDisposed)
                        supportedFilesFrm = new SupportedFilesForm();
                    return supportedFilesFrm;
                });
            }
        }

        /// <summary>
        /// Forms are made on the main window's thread, which runs their messages; the download
        /// thread reads these properties too.
        /// </summary>
        private static T onUiThread<T>(Func<T> get)
        {
            // InvokeRequired is true when the caller is not the thread that created the main
            // window. Invoke then runs get on that thread, blocks the caller until it returns, and
            // hands back its result as object, hence the cast.
            if (mainApplicationUIFrm != null && mainApplicationUIFrm.InvokeRequired)
                return (T) mainApplicationUIFrm.Invoke(get);
            // On the UI thread, before the main window is set, or before its handle exists, the
            // body runs directly on the caller's thread.
            return get();
        }

        /// <summary>
        /// A new fax starts with new select-files, fax-info and send forms.
        /// </summary>
        public static void RecreateSendFaxForms()
        {
            // All three forms are replaced together, so a new fax reuses nothing held by the
            // previous fax's forms.
            selectFilesToFaxFrm = new SelectFilesToFaxPage();
            faxInfoFrm = new FaxInfoForm();
            sendFaxFrm = new SendFaxForm();
        }

        public static void RecreateFaxInfoForm()
        {
            // Only the details form is replaced; the file selection and send forms stay as they
            // are.
            faxInfoFrm = new FaxInfoForm();
        }

        public static void RecreateAddFaxItCreditForm()
        {
            // The next read of AddFaxItCreditFrm returns this new form, not the earlier one.
            addFaxItCreditFrm = new AddFaxItCreditForm();
        }

        /// <summary>
        /// After a registration the main window logs in with the new account, and the preferences
        /// form, which shows the account, is made again.
        /// </summary>
        public static void NewAccountSetup()
        {
            mainApplicationUIFrm.StartSetupCurrentUserInfoThread();
            // Assigned directly, not through the lazy getter, so the form is new even when the old
            // one was only hidden and never disposed.
            preferencesFrm = new PreferencesForm();
        }
    }
}
