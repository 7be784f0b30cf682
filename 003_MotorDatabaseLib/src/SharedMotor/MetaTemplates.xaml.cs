/*
 * Editors for TextMeta (raw value) and ByteMeta (choice list with its child parameters), shared by
 * the motor windows. A new choice updates which children are shown.
 */
using System.Windows;
using System.Windows.Controls;

namespace MotorDatabaseLib.SharedMotor
{
    public partial class MetaTemplates : ResourceDictionary
    {
        public MetaTemplates()
        {
            this.InitializeComponent();
        }

        private void ByteMeta_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is ByteMeta m)
            {
                m.SelectedChangedCommand.Execute(m.CurrentSelected);
            }
        }
    }
}
