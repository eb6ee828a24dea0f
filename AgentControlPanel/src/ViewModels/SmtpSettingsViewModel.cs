/*
 * Holds editable SMTP settings for the agent and converts them to and from AgentSmtpSettings.
 * ApplySettings loads a settings object through the property setters, so every changed value
 * raises its notification. BuildSettings copies the current values into a new object.
 * IsSettingsValid is computed from fields and has no storage of its own.
 */
using System.Windows.Threading;
using Agent.Data.Remote;

namespace Agent.ControlPanel.ViewModels
{
    public class SmtpSettingsViewModel : ViewModelBase
    {
        private string _smtpServer;
        private int _smtpPort;
        private string _user;
        private string _password;
        private bool _useSsl;
        private string _defaultSender;

        public SmtpSettingsViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
        }

        public string SmtpServer
        {
            get { return _smtpServer; }
            set
            {
                // String == compares by value, so setting the same text again does nothing, while
                // null and empty count as different.
                if (value == _smtpServer)
                {
                    return;
                }

                _smtpServer = value;
                OnPropertyChanged("SmtpServer");
                // IsSettingsValid reads only the server and the default sender, so only these two
                // setters announce it as changed.
                OnPropertyChanged("IsSettingsValid");
            }
        }

        public int SmtpPort
        {
            get { return _smtpPort; }
            set
            {
                if (value == _smtpPort)
                {
                    return;
                }

                _smtpPort = value;
                OnPropertyChanged("SmtpPort");
            }
        }

        public string User
        {
            get { return _user; }
            set
            {
                if (value == _user)
                {
                    return;
                }

                _user = value;
                OnPropertyChanged("User");
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                if (value == _password)
                {
                    return;
                }

                _password = value;
                OnPropertyChanged("Password");
            }
        }

        public bool UseSsl
        {
            get { return _useSsl; }
            set
            {
                if (value == _useSsl)
                {
                    return;
                }

                _useSsl = value;
                OnPropertyChanged("UseSsl");
            }
        }

        public string DefaultSender
        {
            get { return _defaultSender; }
            set
            {
                if (value == _defaultSender)
                {
                    return;
                }

                _defaultSender = value;
                OnPropertyChanged("DefaultSender");
                OnPropertyChanged("IsSettingsValid");
            }
        }

        public bool IsSettingsValid
        {
            // Both strings must be non-empty, and port, user, password and SSL play no part. A
            // server with an empty default sender is invalid.
            get { return !string.IsNullOrEmpty(_smtpServer) && !string.IsNullOrEmpty(_defaultSender); }
        }

        public void ApplySettings(AgentSmtpSettings smtpSettings)
        {
            // Values equal to the current ones raise nothing. A fresh view model starts with null
            // strings, port 0 and SSL off.
            SmtpServer = smtpSettings.SmtpServer;
            SmtpPort = smtpSettings.SmtpPort;
            User = smtpSettings.User;
            Password = smtpSettings.Password;
            UseSsl = smtpSettings.UseSsl;
            DefaultSender = smtpSettings.DefaultSender;
        }

        public AgentSmtpSettings BuildSettings()
        {
            // Each call returns a new object, so later edits to this view model do not reach a
            // settings object already built.
            return new AgentSmtpSettings
            {
                SmtpServer = SmtpServer,
                SmtpPort = SmtpPort,
                User = User,
                Password = Password,
                UseSsl = UseSsl,
                DefaultSender = DefaultSender
            };
        }
    }
}
