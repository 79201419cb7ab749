using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CookComputing.XmlRpc;
using Welveno.Dialogs;
using Welveno.Preferences;
using Welveno.XMLRPC;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Welveno.Tests
{
    [CollectionDefinition("Welveno")]
    public class WelvenoCollection : ICollectionFixture<ProgramFixture>
    {
    }

    /// <summary>
    /// Starts Welveno once for all tests, as its Main does for a first launch, against the
    /// stand-ins that .ci/run starts (fax service on http://localhost, sshd on port 22), with a
    /// registered account saved in welveno.ini. Forms are driven on the program's UI thread.
    /// </summary>
    public class ProgramFixture
    {
        public const string UploadHome = "/home/YOUR_CLIENT_NAME";
        public const string AccountName = "Ada Tester";
        public const string AccountBusiness = "Tester Ltd";

        public ProgramFixture()
        {
            // The program reads welveno.ini beside its executable, here the test host's.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "welveno.ini"),
                Path.Combine(Application.StartupPath, "welveno.ini"), true);
            UserPreferences prefs = UserPreferences.instance();
            string username = RegisterAccount(AccountName, AccountBusiness);
            prefs.Username = username;
            prefs.Password = "secret";
            prefs.Name = AccountName;
            prefs.EmailAddress = username + "@example.com";
            prefs.saveSettings();

            Thread ui = new Thread(() => typeof(MainApplicationUI).GetMethod("RunOnce", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] {new string[0]}));
            ui.IsBackground = true;
            ui.Start();
            WaitFor(() => GlobalForms.MainApplicationUIFrm != null && GlobalForms.MainApplicationUIFrm.IsHandleCreated);
            // The login thread has ended once Setup Account is enabled.
            WaitFor(() => Get<PictureBox>(Main, "setupAccountIcon").Enabled);
        }

        public MainApplicationUI Main
        {
            get { return GlobalForms.MainApplicationUIFrm; }
        }

        /// <summary>
        /// A new account on the fax service stand-in, with password "secret".
        /// </summary>
        public static string RegisterAccount(string name, string business)
        {
            string username = "user" + Guid.NewGuid().ToString("N").Substring(0, 10);
            XmlRpcStruct answer = EvbeBexClient.Instance.registerUser(name, username, "secret",
                username + "@example.com", business, "5551234", "", "tests");
            Assert.Equal(1, Convert.ToInt32(answer["Status"]));
            return username;
        }

        /// <summary>
        /// Runs the action with the service out of reach: the client's proxy points at a closed port.
        /// </summary>
        public static void WithServiceUnreachable(Action action)
        {
            XmlRpcClientProtocol proxy = Get<XmlRpcClientProtocol>(EvbeBexClient.Instance, "rpcClient");
            string url = proxy.Url;
            proxy.Url = "http://localhost:9/";
            try
            {
                action();
            }
            finally
            {
                proxy.Url = url;
            }
        }

        public void OnUi(Action action)
        {
            Main.Invoke(action);
        }

        public T OnUi<T>(Func<T> function)
        {
            return (T) Main.Invoke(function);
        }

        /// <summary>
        /// Runs on the UI thread without waiting, for actions that open a modal dialog.
        /// </summary>
        public void Post(Action action)
        {
            Main.BeginInvoke(action);
        }

        public static object Get(object target, string field)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (info != null)
                    return info.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        public static T Get<T>(object target, string field)
        {
            return (T) Get(target, field);
        }

        public static object Call(object target, string method, params object[] args)
        {
            Type[] types = Array.ConvertAll(args, a => a.GetType());
            for (Type type = target is Type ? (Type) target : target.GetType(); type != null; type = type.BaseType)
            {
                BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly;
                MethodInfo info = type.GetMethod(method, flags, null, types, null);
                if (info == null && Array.FindAll(type.GetMethods(flags), m => m.Name == method).Length == 1)
                    info = type.GetMethod(method, flags);
                if (info != null)
                    return info.Invoke(target is Type ? null : target, args);
            }
            throw new MissingMethodException(target.ToString(), method);
        }

        /// <summary>
        /// A click as the user gives it: the control's Click event on the UI thread, without
        /// waiting for what it opens.
        /// </summary>
        public void Click(Control control)
        {
            Post(() => Call(control, "OnClick", EventArgs.Empty));
        }

        public static void WaitFor(Func<bool> condition, int seconds = 60)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("Timed out waiting for " + condition.Method.Name);
                Thread.Sleep(100);
            }
        }

        public static List<Form> OpenForms()
        {
            while (true)
            {
                try
                {
                    List<Form> forms = new List<Form>();
                    foreach (Form form in Application.OpenForms)
                        forms.Add(form);
                    return forms;
                }
                catch (InvalidOperationException)
                {
                }
            }
        }

        public static T WaitForVisible<T>() where T : Form
        {
            T found = null;
            WaitFor(() => (found = OpenForms().Find(f => f is T && f.Visible) as T) != null);
            return found;
        }

        /// <summary>
        /// Waits for a message box, answers it with its button at the index (0: OK or Yes) and
        /// gives back its caption and text.
        /// </summary>
        public static string[] AnswerMessageBox(int button = 0)
        {
            Form box = null;
            WaitFor(() => (box = OpenForms().Find(f => f.GetType().Name == "MessageBoxForm" && f.Visible && !f.IsDisposed)) != null);
            string[] shown = new string[] {box.Text, Get<string>(box, "msgbox_text")};
            box.Invoke((Action) (() => Get<Button[]>(box, "buttons")[button].PerformClick()));
            WaitFor(() => !box.Visible || box.IsDisposed);
            return shown;
        }
    }
}
