/*
 * Carries the background brush, text and title of one deviation-compensation status cell; each
 * setter stores the value and raises OnPropertyChanged with that property's name.
 */
using System.Windows.Media;

namespace DriveMaster
{
    public class DeviationCompensateStatus:ViewModelBase
    {
        /// <summary>
        /// Defaults to a white brush and empty strings, so an unset cell shows blank on white
        /// instead of null.
        /// </summary>
        private Brush _Background = new SolidColorBrush(Colors.White);
        public Brush Background
        {
            get { return _Background; }
            set
            {
                _Background = value;
                OnPropertyChanged("Background");
            }
        }

        private string _Text = "";
        public string Text
        {
            get { return _Text; }
            set 
            { 
                _Text = value;
                OnPropertyChanged("Text");
            }
        }

        private string _Title = "";
        public string Title
        {
            get { return _Title; }
            set 
            {
                _Title = value;
                OnPropertyChanged("Title");
            }
        }
    }
}
