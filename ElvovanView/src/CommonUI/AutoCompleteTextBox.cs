/*
 * A text box that raises EnterPressed, after its normal key handling, whenever Enter is pressed.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace Elvovan.CommonUI
{
    public class AutoCompleteTextBox : TextBox
    {
        public event Action EnterPressed;

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Enter && EnterPressed != null)
                EnterPressed();
        }
    }
}
