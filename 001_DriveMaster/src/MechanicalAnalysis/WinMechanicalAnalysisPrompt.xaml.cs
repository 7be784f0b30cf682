/*
 * Shows a modal prompt window for mechanical analysis. The ShowDialog overload picks an icon pack
 * URI and sets the second button's caption and visibility from the PromptType, fills in the title
 * and message, then opens the window modally. Each property raises PropertyChanged only when its
 * value changes, except SecondOptionTitle. The OK handler sets DialogResult to true before
 * closing, while Cancel just closes, so the caller gets true only from OK and false otherwise.
 */
using DriveMaster.Properties.Res;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace DriveMaster.Src.MechanicalAnalysis
{
    /// <summary>
    /// WinMechanicalAnalysisPrompt.xaml 的交互逻辑
    /// </summary>
    public partial class WinMechanicalAnalysisPrompt : Window, INotifyPropertyChanged
    {
        private string _iconFileName;
        private string _promptTitle;
        private string _messageText;
        /// <summary>
        /// Button captions start from Helper resource strings, and ShowDialog may replace the
        /// second one.
        /// </summary>
        private string _firstOptionTitle = Helper.确定;
        /// <summary>
        /// Defaults to Visibility.Visible, the enum's zero value, so the second button shows unless
        /// a prompt kind collapses it.
        /// </summary>
        private Visibility _secondOptionVisible;
        private string _secondOptionTitle = Helper.取消;
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public WinMechanicalAnalysisPrompt()
        {
            InitializeComponent();
            // Deferred to SourceInitialized, the point at which WPF has created the native window
            // handle for this window.
            SourceInitialized += (X, Y) =>
            {
                this.HideMinimizeAndMaximizeButtons();
            };
        }

        /// <summary>
        /// Returns true only when OK was pressed; closing through Cancel or the title bar yields
        /// false, as Window.ShowDialog does.
        /// </summary>
        public bool? ShowDialog(PromptType kind, string promptTitle, string messageText)
        {
            switch (kind)
            {
                case PromptType.QUERY:
                    IconFileName = "pack://application:,,,/Src/MechanicalAnalysis/Img/warning_yellow.png";
                    break;
                // CONFIRM and UNUSUAL collapse the second button, leaving OK as the only choice.
                case PromptType.CONFIRM:
                    IconFileName = "pack://application:,,,/Src/MechanicalAnalysis/Img/information.png";
                    SecondOptionVisible = Visibility.Collapsed;
                    break;
                case PromptType.WARN:
                    IconFileName = "pack://application:,,,/Src/MechanicalAnalysis/Img/warning_yellow.png";
                    break;
                case PromptType.UNUSUAL:
                    IconFileName = "pack://application:,,,/Src/MechanicalAnalysis/Img/close.png";
                    SecondOptionVisible = Visibility.Collapsed;
                    break;
                // Result kinds relabel the second button with the re-measure string;
                // RESULT_FAILURE then also collapses it, so only OK remains visible.
                case PromptType.RESULT_CONFIRMATION:
                    IconFileName = "pack://application:,,,/Src/MechanicalAnalysis/Img/confirm.png";
                    SecondOptionTitle = Helper.重新测量;
                    break;
                case PromptType.RESULT_FAILURE:
                    IconFileName = "pack://application:,,,/Src/MechanicalAnalysis/Img/warning.png";
                    SecondOptionTitle = Helper.重新测量;
                    SecondOptionVisible = Visibility.Collapsed;
                    break;
                // Unrecognized kinds keep the icon null and leave both buttons with their initial
                // captions and visibility.
                default:
                    break;
            }       
            // Title and message are set before the modal call, since base.ShowDialog blocks until
            // the window closes.
            PromptTitle = promptTitle;
            MessageText = messageText;

            return base.ShowDialog();
        }

        public string IconFileName
        {
            get => _iconFileName;
            set
            {
                if (_iconFileName != value)
                {
                    _iconFileName = value;
                    OnPropertyChanged(nameof(IconFileName));
                }
            }
        }

        public string PromptTitle
        {
            get => _promptTitle;
            set
            {
                if (_promptTitle != value)
                {
                    _promptTitle = value;
                    OnPropertyChanged(nameof(PromptTitle));
                }
            }
        }

        public string MessageText
        {
            get => _messageText; 
            set
            {
                if (_messageText != value)
                {
                    _messageText = value;
                    OnPropertyChanged(nameof(MessageText));
                }
            }
        }

        public string FirstOptionTitle
        {
            get => _firstOptionTitle; 
            set
            {
                if (_firstOptionTitle != value)
                {
                    _firstOptionTitle = value;
                    OnPropertyChanged(nameof(FirstOptionTitle));
                }
            }
        }

        public Visibility SecondOptionVisible
        {
            get => _secondOptionVisible; 
            set
            {
                if (_secondOptionVisible != value)
                {
                    _secondOptionVisible = value;
                    OnPropertyChanged(nameof(SecondOptionVisible));
                }    
            }
        }

        /// <summary>
        /// Unlike the other setters, this one raises PropertyChanged on every assignment, even when
        /// the value is unchanged.
        /// </summary>
        public string SecondOptionTitle { get => _secondOptionTitle; 
            set 
            {
                _secondOptionTitle = value;
                OnPropertyChanged(nameof(SecondOptionTitle));
            } 
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // Marks the outcome as accepted, so ShowDialog returns true.
            DialogResult = true;
            this.Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Leaves DialogResult unset, so ShowDialog returns false.
            this.Close();
        }
    }
}
