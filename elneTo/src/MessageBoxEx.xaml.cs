/*
 * Shows a modal, custom-styled replacement for the WPF message box and returns which button was
 * pressed. The static Show builds a fresh window and keeps it in a static field. It labels and
 * hides buttons for the requested MessageBoxButton mode, sets icon, text and title, logs the
 * message by severity, plays a system sound, then blocks in ShowDialog. Each click handler maps
 * the clicked button's name to a MessageBoxResult, stores it in the static result field and closes
 * the window, after which Show returns that value. The window can be dragged because a mouse press
 * is passed to Win32 as a title-bar press.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Media;
using System.Diagnostics;
using System.Runtime.InteropServices;
using elneTo.core;
using System.Reflection;

namespace elneTo
{
    /// <summary>
    /// Logica di interazione per messageBoxEx.xaml
    /// </summary>
    public partial class MessageBoxEx : Window
    {
        /// <summary>
        /// Window currently being shown by Show; the instance methods and click handlers reach
        /// their controls through it rather than through this.
        /// </summary>
        private static MessageBoxEx cMessageBox;

        /// <summary>
        /// Static, so a second dialog opened before this one closes overwrites it. It is reset to
        /// None before each dialog, so closing the window without a button returns None.
        /// </summary>
        private static MessageBoxResult result = MessageBoxResult.OK;

        private enum buttons
        {
            cmd01, cmd02, cmd03,
        }

        /// <summary>
        /// Win32 message for a left-button press in the non-client area; paired with HT_CAPTION it
        /// makes Windows treat the press as one on the title bar.
        /// </summary>
        public const int WM_NCLBUTTONDOWN = 0xA1;
        public const int HT_CAPTION = 0x2;

        [DllImportAttribute("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
        [DllImportAttribute("user32.dll")]
        public static extern bool ReleaseCapture();

        /// <summary>
        /// Lets the window be dragged: releasing the mouse capture lets Windows take over the
        /// press, and sending WM_NCLBUTTONDOWN with HT_CAPTION starts the system's own move loop as
        /// if the caption had been grabbed.
        /// </summary>
        public void move_window(object sender, MouseButtonEventArgs e)
        {
            ReleaseCapture();
            SendMessage(new System.Windows.Interop.WindowInteropHelper(this).Handle,
                        WM_NCLBUTTONDOWN, HT_CAPTION, 0);
        }


        #region constructor
        public MessageBoxEx()
        {
            InitializeComponent();
        }
        #endregion constructor

        #region Enum Type
        /// <summary>
        /// Button mode of the shown dialog, set by Show and read by the click handlers to turn a
        /// button name into a result.
        /// </summary>
        public System.Windows.MessageBoxButton messageButtonType { get; set; }
        #endregion Enum Type

        #region Set value
        /// <summary>
        /// Labels the buttons for the mode: a null or empty label falls back to an Italian default,
        /// and buttons the mode does not use are collapsed so they take no space. For example,
        /// OKCancel with cmd02 empty shows cmd01 and a second button reading ANNULLA, with cmd03
        /// collapsed.
        /// </summary>
        private void SetButton(MessageBoxButton value,
                               string cmd01,
                               string cmd02,
                               string cmd03)
        {
            switch (value)
            {
                case MessageBoxButton.OK:
                    if (String.IsNullOrEmpty(cmd01))
                        cMessageBox.cmd01.Content = "OK";
                    else
                        cMessageBox.cmd01.Content = cmd01;

                        cMessageBox.cmd02.Visibility = System.Windows.Visibility.Collapsed;
                        cMessageBox.cmd03.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                case MessageBoxButton.OKCancel:
                    if (String.IsNullOrEmpty(cmd01))
                        cMessageBox.cmd01.Content = "OK";
                    else
                        cMessageBox.cmd01.Content = cmd01;

                    if (String.IsNullOrEmpty(cmd02))
                        cMessageBox.cmd02.Content = "ANNULLA";
                    else
                        cMessageBox.cmd02.Content = cmd02;
                    
                        cMessageBox.cmd03.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                case MessageBoxButton.YesNoCancel:
                    if (String.IsNullOrEmpty(cmd01))
                        cMessageBox.cmd01.Content = "SI";
                    else
                        cMessageBox.cmd01.Content = cmd01;

                    if (String.IsNullOrEmpty(cmd02))
                        cMessageBox.cmd02.Content = "NO";
                    else
                        cMessageBox.cmd02.Content = cmd02;

                    if (String.IsNullOrEmpty(cmd03))
                        cMessageBox.cmd03.Content = "ANNULLA";
                    else
                        cMessageBox.cmd03.Content = cmd03;
                        break;
                case MessageBoxButton.YesNo:
                    if (String.IsNullOrEmpty(cmd01))
                        cMessageBox.cmd01.Content = "SI";
                    else
                        cMessageBox.cmd01.Content = cmd01;

                    if (String.IsNullOrEmpty(cmd02))
                        cMessageBox.cmd02.Content = "NO";
                    else
                        cMessageBox.cmd02.Content = cmd02;

                    cMessageBox.cmd03.Visibility = System.Windows.Visibility.Collapsed;
                    break;
            }

        }

        /// <summary>
        /// Maps a button name to a result by comparing it with the names of the three button
        /// controls, so the meaning depends on position and mode, not on the label. Example: in
        /// YesNoCancel, cmd03 gives Cancel, while in YesNo the same name matches nothing and gives
        /// None.
        /// </summary>
        private MessageBoxResult GetResultType(string name, MessageBoxButton messageButtonType)
        {
            switch (messageButtonType)
            {
                case MessageBoxButton.OK:
                    if ((name == cmd01.Name)) return MessageBoxResult.OK;
                    break;
                case MessageBoxButton.OKCancel:
                    if ((name == cmd01.Name)) return MessageBoxResult.OK;
                    if ((name == cmd02.Name)) return MessageBoxResult.Cancel;
                    break;
                case MessageBoxButton.YesNoCancel:
                    if ((name == cmd01.Name)) return MessageBoxResult.Yes;
                    if ((name == cmd02.Name)) return MessageBoxResult.No;
                    if ((name == cmd03.Name)) return MessageBoxResult.Cancel;
                    break;
                case MessageBoxButton.YesNo:
                    if ((name == cmd01.Name)) return MessageBoxResult.Yes;
                    if ((name == cmd02.Name)) return MessageBoxResult.No;
                    break;
            }

            return MessageBoxResult.None;
        }

        /// <summary>
        /// Plays the Windows system sound for the icon type; aliases such as Error and Warning
        /// share values with Hand and Exclamation, so they land in the same cases. None plays
        /// nothing and clears the icon image, as SetIcon does.
        /// </summary>
        private void PlaySound(MessageBoxImage icon)
        {
            switch (icon)
            {
                case MessageBoxImage.Hand:
                    SystemSounds.Hand.Play();
                    break;
                case MessageBoxImage.Asterisk:
                    SystemSounds.Asterisk.Play();
                    break;
                case MessageBoxImage.Exclamation:
                    SystemSounds.Exclamation.Play();
                    break;
                case MessageBoxImage.Question:
                    SystemSounds.Question.Play();
                    break;
                case MessageBoxImage.None:
                    cMessageBox.iconImage.Source = null;
                    break;
            }
        }

        /// <summary>
        /// Loads the icon from images packed into the application via pack URIs; None removes any
        /// image.
        /// </summary>
        private void SetIcon(MessageBoxImage icon)
        {
            switch (icon)
            {
                case MessageBoxImage.Hand:
                    cMessageBox.iconImage.Source = new BitmapImage(new Uri("pack://application:,,,/images/messageBoxEx/error.png", UriKind.RelativeOrAbsolute));
                    break;
                case MessageBoxImage.Asterisk:
                    cMessageBox.iconImage.Source = new BitmapImage(new Uri("pack://application:,,,/images/messageBoxEx/information.png", UriKind.RelativeOrAbsolute));
                    break;
                case MessageBoxImage.Exclamation:
                    cMessageBox.iconImage.Source = new BitmapImage(new Uri("pack://application:,,,/images/messageBoxEx/warning.png", UriKind.RelativeOrAbsolute));
                    break;
                case MessageBoxImage.Question:
                    cMessageBox.iconImage.Source = new BitmapImage(new Uri("pack://application:,,,/images/messageBoxEx/question.png", UriKind.RelativeOrAbsolute));
                    break;
                case MessageBoxImage.None:
                    cMessageBox.iconImage.Source = null;
                    break;
            }
        }

        /// <summary>
        /// Logs only the icon types that have a log level: Hand as error, Asterisk as info,
        /// Exclamation as warning; Question and None write nothing.
        /// </summary>
        private void WriteLog(MessageBoxImage icon, string _mth, string _cls, string message)
        {
            switch (icon)
            {
                case MessageBoxImage.Hand:
                    core.Log.LogWrite(message, core.Log.logType.error, _mth, _cls);
                    break;
                case MessageBoxImage.Asterisk:
                    core.Log.LogWrite(message, core.Log.logType.info, _mth, _cls);
                    break;
                case MessageBoxImage.Exclamation:
                    core.Log.LogWrite(message, core.Log.logType.warning, _mth, _cls);
                    break;
                case MessageBoxImage.Question:
                    break;
                case MessageBoxImage.None:
                    break;
            }
        }
        #endregion Set value

        #region Press button

        #endregion Press button

        #region Show
        #region Eseguibi
        public static MessageBoxResult Show(
            string message,
            string title = "Errore",
            MessageBoxButton button = MessageBoxButton.OK,
            MessageBoxImage icon = MessageBoxImage.Exclamation,
            TextAlignment textAlig = TextAlignment.Center,
            string _cmd01 = "",
            string _cmd02 = "",
            string _cmd03 = "")
        {
            // Frame 1 is the method that called Show, so the log entry names the caller rather
            // than Show itself.
            MethodBase currentMethod = new StackTrace().GetFrame(1).GetMethod();
            string cls_nm = currentMethod.ReflectedType.Name.ToString();

            // A new window is built on every call, since a WPF window cannot be shown again once
            // it has been closed.
            cMessageBox = new MessageBoxEx();

            cMessageBox.messageButtonType = button;
            cMessageBox.SetButton(button, _cmd01, _cmd02, _cmd03);
            cMessageBox.txtMessage.Text = message;
            cMessageBox.txtMessage.TextAlignment = textAlig;
            cMessageBox.txtTitle.Text = title;
            cMessageBox.SetIcon(icon);
            // The logged text is a space, the title, a bar and the message; with the defaults and
            // message X it reads " Errore | X" at warning level.
            cMessageBox.WriteLog(icon, cls_nm.ToString(), currentMethod.ToString(), " " + title + " | " + message);
            cMessageBox.PlaySound(icon);

            cMessageBox.ShowInTaskbar = true;
            // CenterOwner needs this owner to center against; it also keeps the dialog tied to the
            // main window.
            cMessageBox.Owner = Application.Current.MainWindow;

            // Centra il messagebox rispetto alla finestra proprietaria
            cMessageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            result = MessageBoxResult.None;
            // ShowDialog blocks until the window closes, so the return below reads whatever a
            // click handler stored just before closing.
            cMessageBox.ShowDialog();

            return result;
        }
        #endregion Dialog

        #region Eventi
        /// <summary>
        /// The three click handlers are identical; the result comes from the sender's Name, not
        /// from which handler ran.
        /// </summary>
        private void cmd01_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            // The result must be stored before Close, because Close ends ShowDialog and Show reads
            // result straight after.
            result = this.GetResultType(button.Name, cMessageBox.messageButtonType);

            cMessageBox.Close();
        }

        private void cmd02_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            result = this.GetResultType(button.Name, cMessageBox.messageButtonType);

            cMessageBox.Close();
        }

        private void cmd03_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            result = this.GetResultType(button.Name, cMessageBox.messageButtonType);

            cMessageBox.Close();
        }
        #endregion Eventi

        #endregion Show
    }
}
