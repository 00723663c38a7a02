using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SydaRo.Resources.UserControls
{
    /// <summary>
    /// Interaction logic for TextControl.xaml
    /// </summary>
    public partial class TextControl : TextBlock
    {
        /// <summary>
        /// A TextBlock whose inlines can be replaced as a whole through the InlineList property.
        /// </summary>
        public TextControl()
        {
            InitializeComponent();
        }

        // Using a DependencyProperty as the backing store for InlineList.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty InlineListProperty =
            DependencyProperty.RegisterAttached("InlineList", typeof(InlineCollection), typeof(TextControl),
                        new PropertyMetadata(null, new PropertyChangedCallback(OnInlineListPropertyChanged)));

        /// <summary>
        /// This InlineList property is accessible as a normal property of this class. This is a read-write property.
        /// </summary>
        public InlineCollection InlineList
        {
            get { return (InlineCollection)GetValue(InlineListProperty); }
            set { SetValue(InlineListProperty, value); }
        }

        /// <summary>
        /// Moves the inlines from the new collection into this control, replacing whatever was
        /// shown before.
        /// </summary>
        private static void OnInlineListPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            TextControl textControl = obj as TextControl;
            if (textControl != null)
            {
                try
                {
                    // Clearing first means that a null or non-collection value leaves the control
                    // empty.
                    textControl.Inlines.Clear();
                    InlineCollection newInlines = e.NewValue as InlineCollection;
                    if (newInlines != null)
                    {
                        // The count is captured before the loop because adding an inline here
                        // removes it from its old collection. Adding FirstInline therefore moves
                        // each element in turn: three inlines take three iterations, and the
                        // source ends up empty.
                        int count = newInlines.Count;
                        for (int i = 0; i < count; i++)
                        {
                            textControl.Inlines.Add(newInlines.FirstInline);
                        }
                    }
                }
                catch (System.Exception)
                {

                }
            }
        }
    }
}
