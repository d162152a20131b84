/*
 * A Windows Forms base form that adds a FixedFont flag, false until set.
 */
using System;
using System.Windows.Forms;

public class HPForm : Form
{
    private Boolean _FixedFont;

    public Boolean FixedFont
    {
        get { return _FixedFont; }
        set { _FixedFont = value; }
    }

    public HPForm() : base()
    {
        _FixedFont = false;
    }
}
