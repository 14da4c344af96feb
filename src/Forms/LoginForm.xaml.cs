/*
 * Runs the sign-in window: it sets up the API client when the window is built, checks the form
 * fields, sends login or registration requests, and on success copies the returned account into
 * the shared Current and UserDetails state. It can also store that account in the local SQLite
 * login table, then hides itself and opens the main window. Both request paths report progress and
 * errors through one dialog made of a message text, a progress bar and an error icon. They also
 * share the static IsCanceled flag, which the cancel button sets and each new attempt clears. Two
 * other handlers only swap the right-hand panel's title, text and background image between the
 * login and sign-up views.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DeepSoundClient;
using DeepSoundClient.Classes.Auth;
using DeepSoundClient.Classes.Global;
using DeepSoundClient.Requests;
using DeepSoundDesktop.Forms.UserControls;
using DeepSoundDesktop.Functions;
using DeepSoundDesktop.Helpers;
using DeepSoundDesktop.Language;
using DeepSoundDesktop.SQLite;
using DeepSoundDesktop.SQLite.DataTables;
using Newtonsoft.Json;

namespace DeepSoundDesktop.Forms;

public partial class LoginForm : Window
{
    #region Variables

    /// <summary>
    /// Static, so every instance of this window shares it. The cancel button sets it and each login
    /// or registration attempt clears it at the start. It is read only after the server reply
    /// arrives, where it decides whether the account is stored and the main window opened.
    /// </summary>
    public static bool IsCanceled;
    /// <summary>
    /// Copied from the checkbox at each login attempt. The registration path never reads it.
    /// </summary>
    private bool _keepMeSignedIn = false;
    /// <summary>
    /// Hold the values of the last submitted attempt and are overwritten by the next one. Only
    /// registration writes _email and _repassword.
    /// </summary>
    private string _username = "", _password = "" ,_email = "", _repassword = "";
        
    #endregion

    #region Functions

    /// <summary>
    /// Any exception from InitializeComponent or the client setup is reported rather than thrown.
    /// The window is therefore still constructed even when client setup fails.
    /// </summary>
    public LoginForm()
    {
        try
        {
            InitializeComponent();

            // Runs on every construction of this form. The package name is the executing
            // assembly's short name, and the security and debug-logging switches come from
            // AppSettings.
            InitializeDeepSound.Initialize(
                AppSettings.TripleDesAppServiceProvider,
                PackageName: System.Reflection.Assembly.GetExecutingAssembly().GetName(true).Name,
                AvoidNotVerifiedSslPeer: AppSettings.WebExceptionSecurity,
                AddDebuggingLogs: AppSettings.SetApisReportMode);
        }
        catch (Exception e)
        {
            e.DisplayReportResultTrack();
        }
    }

    /// <summary>
    /// Only raises the flag and does not stop the pending request. The login and registration code
    /// checks the flag after its await returns, so a reply that arrives later is applied only in
    /// part.
    /// </summary>
    private void LoadingCancelButton_OnClick(object sender, RoutedEventArgs e)
    {
        IsCanceled = true;
    }

    #endregion
    
    #region Events

    private void Btn_Close_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // Closing and shutting down the application are followed by Environment.Exit(0), which
            // ends the process with exit code 0 even if other windows or foreground threads are
            // still running.
            Close();
            Application.Current.Shutdown();
            Environment.Exit(0);
        }
        catch (Exception ex)
        {
            ex.DisplayReportResultTrack();
        }
    }

    private void Btn_ForgotPassword_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // Appends the reset path to the client's website URL. UseShellExecute must be true for
            // the operating system to open the URL in the default browser, because under .NET Core
            // it defaults to false and starting a URL directly then fails.
            var startInfo = new System.Diagnostics.ProcessStartInfo(InitializeDeepSound.WebsiteUrl + "/forgot-password") { UseShellExecute = true };
            var process = new System.Diagnostics.Process();
            process.StartInfo = startInfo;
            process.Start();
        }
        catch (Exception ex)
        {
            ex.DisplayReportResultTrack();
        }
    }

    private void Btn_Login_OnClick(object sender, RoutedEventArgs e)
    {
        // Fire-and-forget call to an async void method. Its exceptions are handled inside it,
        // because nothing awaits it here.
        Btn_Login_Async();
    }

    /// <summary>
    /// Reports its own errors, since an exception escaping an async void method would go straight
    /// to the dispatcher.
    /// </summary>
    private async void Btn_Login_Async()
    {
        try
        {
            // When offline, no request is sent; the dialog shows the internet message with the
            // error icon.
            if (IMethods.CheckForInternetConnection()) // Connected
            {
                try
                {
                    // "Keep me signed in" follows the box at each attempt.
                    _keepMeSignedIn = btn_KeepMeSignedIn.IsChecked == true;
                    
                    // Clears a cancel left over from an earlier attempt, so this attempt is not
                    // treated as cancelled before it starts.
                    if (IsCanceled)
                        IsCanceled = false;

                    DialogMessage.Text = LocalResource.label_PleaseWait;
                    DialogProgressBar.Visibility = Visibility.Visible;
                    IconError.Visibility = Visibility.Hidden;

                    // Only the first empty field is reported, with username checked before
                    // password. Whitespace-only input is not empty and passes this check.
                    if (NameTextBox.Text == "")
                    {
                        DialogMessage.Focus();
                        DialogMessage.Text = LocalResource.label_Please_Write_Your_Username;
                        DialogProgressBar.Visibility = Visibility.Hidden;
                        IconError.Visibility = Visibility.Visible;
                    }
                    else if (PasswordBox.Password == "")
                    {
                        PasswordBox.Focus();
                        DialogMessage.Text = LocalResource.label_Please_Write_Your_Password;
                        DialogProgressBar.Visibility = Visibility.Hidden;
                        IconError.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        try
                        {
                            _username = NameTextBox.Text;
                            _password = PasswordBox.Password;

                            // The reply is a status code plus a payload whose runtime type depends
                            // on the outcome. Status 200 is handled as carrying a LoginObject, and
                            // any other status is checked for an ErrorObject.
                            var (apiStatus, data) = await RequestsAsync.Auth.LoginAsync(_username, _password);
                            switch (apiStatus)
                            {
                                case 200:
                                {
                                    // If the payload is not a LoginObject, nothing is copied or
                                    // stored. The block below still runs on status 200.
                                    if (data is LoginObject result)
                                    {
                                        // The token and user details are set even if cancel was
                                        // pressed; only storing the account and opening the main
                                        // window depend on the flag.
                                        Current.AccessToken = result.AccessToken;

                                        UserDetails.UserID = result.Data.Id;
                                        UserDetails.Username = result.Data.Username;
                                        UserDetails.Avatar = result.Data.Avatar;
                                        UserDetails.IsArtist = result.Data.Artist;
                                        UserDetails.IsPro = result.Data.IsPro;
                                        UserDetails.Admin = result.Data.Admin;
                                        
                                        // A cancelled sign-in stores nothing.
                                        if (_keepMeSignedIn && IsCanceled == false)
                                        {
                                            // The row holds the token, the whole user object
                                            // serialized to JSON, and the numeric Id converted to
                                            // a string, with Status "Active".
                                            var sql = new SqLiteDatabase();
                                            var userData = new LoginDataTb
                                            {
                                                AccessToken = result.AccessToken,
                                                UserData = JsonConvert.SerializeObject(result.Data),
                                                Username = result.Data.Username,
                                                Email = result.Data.Email,
                                                UserId = result.Data.Id.ToString(),
                                                Status = "Active"
                                            };
                                            sql.Insert_To_LoginTable(userData);
                                        }
                                    }

                                    // If cancel was pressed during the request, the login window
                                    // stays open and the dialog is left as it was.
                                    if (IsCanceled == false)
                                    {
                                        DialogHost.IsOpen = false;
                                        // Hides rather than closes, so this window object stays
                                        // alive while the main window runs.
                                        Hide();
                                        
                                        // Open MainWindow 
                                        var mainForm = new MainWindow();
                                        // The home control is created with a reference to the new
                                        // main window and assigned before the window is shown.
                                        mainForm._ucHome = new UC_Home(mainForm);
                                        mainForm.Show();
                                    }
                                    
                                    break;
                                }
                                // Covers every status other than 200. If the payload is not an
                                // ErrorObject, the dialog is not updated and keeps its "please
                                // wait" state.
                                default:
                                {
                                    if (data is ErrorObject error)
                                    {
                                        DialogMessage.Text = error.Error;
                                        DialogProgressBar.Visibility = Visibility.Hidden;
                                        IconError.Visibility = Visibility.Visible;
                                    }

                                    break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed request puts the exception message into the dialog, swaps
                            // the progress bar for the error icon, and also reports the exception.
                            DialogMessage.Text = ex.Message;
                            DialogProgressBar.Visibility = Visibility.Hidden;
                            IconError.Visibility = Visibility.Visible;
                            ex.DisplayReportResultTrack();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ex.DisplayReportResultTrack();
                }
            }
            else
            {
                DialogMessage.Text = LocalResource.label_Please_Check_Your_Internet;
                DialogProgressBar.Visibility = Visibility.Hidden;
                IconError.Visibility = Visibility.Visible;
            }
        }
        catch (Exception e)
        {
            // Only failures outside the inner handlers reach here; they close the dialog after
            // reporting.
            e.DisplayReportResultTrack();
            DialogHost.IsOpen = false;
        }
    }
    
    /// <summary>
    /// Follows the same steps as login but with four fields. Unless cancelled, it stores the
    /// account whether or not "keep me signed in" is checked, and it waits two seconds before
    /// showing the main window.
    /// </summary>
    private async void Btn_Register_Async()
    {
        try
        {
            if (IMethods.CheckForInternetConnection()) // Connected
            {
                try
                {
                    if (IsCanceled)
                        IsCanceled = false;

                    DialogMessage.Text = LocalResource.label_PleaseWait;
                    DialogProgressBar.Visibility = Visibility.Visible;
                    IconError.Visibility = Visibility.Hidden;

                    // Fields are checked in order: username, email, password, confirmation. Only
                    // the first empty one is reported and focused.
                    if (RegisterUsernameTextBox.Text == "")
                    {
                        DialogMessage.Focus();
                        DialogMessage.Text = LocalResource.label_Please_Write_Your_Username;
                        DialogProgressBar.Visibility = Visibility.Hidden;
                        IconError.Visibility = Visibility.Visible;
                    }
                    else if (RegisterEmailTextBox.Text == "")
                    {
                        RegisterEmailTextBox.Focus();
                        DialogMessage.Text = LocalResource.label_Please_Write_Your_Email;
                        DialogProgressBar.Visibility = Visibility.Hidden;
                        IconError.Visibility = Visibility.Visible;
                    }
                    else if (RegisterPasswordTextBox.Password == "")
                    {
                        RegisterPasswordTextBox.Focus();
                        DialogMessage.Text = LocalResource.label_Please_Write_Your_Password;
                        DialogProgressBar.Visibility = Visibility.Hidden;
                        IconError.Visibility = Visibility.Visible;
                    }
                    else if (RegisterConfirmPasswordTextBox.Password == "")
                    {
                        RegisterConfirmPasswordTextBox.Focus();
                        DialogMessage.Text = LocalResource.label_Please_Confirm_Password;
                        DialogProgressBar.Visibility = Visibility.Hidden;
                        IconError.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        _username = RegisterUsernameTextBox.Text;
                        _email = RegisterEmailTextBox.Text;
                        _password = RegisterPasswordTextBox.Password;
                        _repassword = RegisterConfirmPasswordTextBox.Password;

                        // The two passwords are not compared locally; both are sent, and the
                        // server's reply decides the outcome.
                        var dataRegistration = await RequestsAsync.Auth.RegisterAsync(_username, _email, _username, _password, _repassword);
                        if (dataRegistration.Item1 == 200)
                        {
                            // The as cast yields null for any other payload type, and in that case
                            // nothing further happens on status 200.
                            var resultRegistration = dataRegistration.Item2 as RegisterObject;
                            if (resultRegistration != null)
                            {
                                Current.AccessToken = resultRegistration.AccessToken;

                                UserDetails.UserID = resultRegistration.Data.Id;
                                UserDetails.Username = resultRegistration.Data.Username;
                                UserDetails.Avatar = resultRegistration.Data.Avatar;
                                UserDetails.IsArtist = resultRegistration.Data.Artist;
                                UserDetails.IsPro = resultRegistration.Data.IsPro;
                                UserDetails.Admin = resultRegistration.Data.Admin;

                                var sql = new SqLiteDatabase();

                                // The row is built before the cancel check but inserted only when
                                // the attempt was not cancelled.
                                var userData = new LoginDataTb
                                {
                                    AccessToken = resultRegistration.AccessToken,
                                    UserData = JsonConvert.SerializeObject(resultRegistration.Data),
                                    Username = resultRegistration.Data.Username,
                                    Email = resultRegistration.Data.Email,
                                    UserId = resultRegistration.Data.Id.ToString(),
                                    Status = "Active"
                                };

                                // A cancelled registration stores nothing.
                                if (IsCanceled == false)
                                {
                                    sql.Insert_To_LoginTable(userData);
                                    DialogHost.IsOpen = false;
                                    Hide();
                                        
                                    // Open MainWindow 
                                    var mainForm = new MainWindow();
                                    mainForm._ucHome = new UC_Home(mainForm);
                                    // For these two seconds the login window is already hidden and
                                    // the main window not yet shown, so neither is visible.
                                    await Task.Delay(2000);
                                    mainForm.Show();
                                }
                            }
                        }
                        else
                        {
                            // A non-ErrorObject payload leaves the dialog unchanged.
                            var error = dataRegistration.Item2 as ErrorObject;
                            if (error != null)
                            {
                                DialogMessage.Focus();
                                DialogMessage.Text = error.Error;
                                DialogProgressBar.Visibility = Visibility.Hidden;
                                IconError.Visibility = Visibility.Visible;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Request exceptions are shown in the dialog and also reported.
                    DialogMessage.Focus();
                    DialogMessage.Text = ex.Message;
                    DialogProgressBar.Visibility = Visibility.Hidden;
                    IconError.Visibility = Visibility.Visible;
                    ex.DisplayReportResultTrack();
                }
            }
            else
            {
                DialogMessage.Text = LocalResource.label_Please_Check_Your_Internet;
                DialogProgressBar.Visibility = Visibility.Hidden;
                IconError.Visibility = Visibility.Visible;
            }
        }
        catch (Exception e)
        {
            e.DisplayReportResultTrack();
            // Only failures outside the inner handler reach here; they close the dialog.
            DialogHost.IsOpen = false;
        }
    }

    private void Btn_Login_OnKeyDown(object sender, KeyEventArgs e)
    {
        // Enter in the control this handler is attached to starts a login; every other key is
        // ignored.
        if (e.Key == Key.Enter)
            Btn_Login_Async();
    }

    private void Btn_SignUp_OnClick(object sender, RoutedEventArgs e)
    {
        // Fire-and-forget, like the login button; the registration method handles its own
        // exceptions.
        Btn_Register_Async();
    }
    
    private void Btn_NewAccount_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            RightBigText.Content = LocalResource.label_SignUp;
            RightSmallText.Text = LocalResource.label_RightSmallTextSignUp;
            RightImage.ImageSource =
                new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/" +
                                                                     System.Reflection.Assembly
                                                                         .GetExecutingAssembly().GetName()
                                                                         .Name + ";component//" +
                                                                     "Images/Backgrounds/signUpBg.png",
                    UriKind.Absolute));
        }
        catch (Exception exception)
        {
            exception.DisplayReportResultTrack();
        }
    }

    /// <summary>
    /// Restores the login title, text and background using the same pack URI pattern with
    /// loginBg.png. A bad resource path is reported instead of crashing the window.
    /// </summary>
    private void Btn_Back_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            RightBigText.Content = LocalResource.label_Login;
            RightSmallText.Text = LocalResource.label_RightTextLogin;
            RightImage.ImageSource =
                new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/" +
                                                                     System.Reflection.Assembly
                                                                         .GetExecutingAssembly().GetName()
                                                                         .Name + ";component//" +
                                                                     "Images/Backgrounds/loginBg.png",
                    UriKind.Absolute));
        }
        catch (Exception exception)
        {
            exception.DisplayReportResultTrack();
        }
    }
    
    #endregion
}
