/*
 * A WinForms message box with a text label, an optional icon drawn in OnPaint, up to three buttons
 * and an optional checkbox. Callers set the buttons and the option after construction, and the
 * widths of those controls are summed into buttonBarWidth. On Load, a single button is added if
 * none was set, the client size grows to fit the text and the button row, and the visible buttons
 * are packed from right to left. Button_Click records which button was pressed in Result, and
 * OptionChecked reports the checkbox state.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

class MessageDialog : Form
{
	private int minWidth;
	private int minHeight;
	/// <summary>
	/// Summed by LayoutButtons, ShowOptionChecked and Dialog_Load, then used by AdjustWindowSize as
	/// a lower bound on the window width.
	/// </summary>
	private int buttonBarWidth;

	// Dimensions.
	private const int TextTopG = 10; // Gap between text or icon top and client rect top.
	private const int TextLeftG = 16; // Gap between content and client rect left or right.
	private const int BtnG = 5; // Gap between two buttons.
	private const int CheckG = 15; // Gap between checkbox and buttons.
	private const int TextBottomG = 30; // Gap between text bottom and button rect top.

	private IContainer components;

	private CheckBox cbCheck;
	private Button btn1;
	private Button btn2;
	private Label labText;
	private Button btn3;

    public MessageDialog(string message, string title) : this(message, title, MessageBoxIcon.None) { }
    public MessageDialog(string message, string title, MessageBoxIcon messageIcon) : this(message, title, GetMessageBoxIcon(messageIcon)) { }

	/// <summary>
	/// With no icon, the label moves into the top-left gap where the icon would sit; with an icon
	/// it keeps its designer position at x 58.
	/// </summary>
	public MessageDialog(string message, string title, Icon icon)
	{
		InitializeComponent();

		labText.Text = message;
		Text = title;
		this.icon = icon;
		if (this.icon == null)
			labText.Location = new Point(TextLeftG, TextTopG);
	}


	// Get the Icon of type 'MessageBoxIcon'.
	private static Icon GetMessageBoxIcon(MessageBoxIcon messageIcon)
	{
		// None and any value not listed return null, so no icon is drawn.
		switch (messageIcon)
		{
			case MessageBoxIcon.None:
				break;
			case MessageBoxIcon.Error:
				return SystemIcons.Error;
			case MessageBoxIcon.Question:
				return SystemIcons.Question;
			case MessageBoxIcon.Exclamation:
				return SystemIcons.Exclamation;
			case MessageBoxIcon.Asterisk:
				return SystemIcons.Asterisk;
		}

		return null;
	}

	/// <summary>
	/// These act only as lower bounds; AdjustWindowSize also keeps the current client size as a
	/// floor.
	/// </summary>
	public void SetMinimumSize(int width, int height)
	{
		minWidth = width;
		minHeight = height;
	}

	/// <summary>
	/// Set the buttons text and selection result.
	/// You shoule call this method right before display the dialog.
	/// </summary>
	public void SetButtonLabels(params string[] buttons)
	{
		// Every button gets DialogResult.None, so Button_Click closes the form itself.
		DialogResult[] results = new DialogResult[buttons.Length];
		for (int i = 0; i < buttons.Length; ++i)
			results[i] = DialogResult.None;
		ConfigureButtons(buttons, results);
	}

	public void ConfigureButtons(string[] buttons, DialogResult[] results)
	{
		LayoutButtons(buttons, results, 1);
	}

	/// <summary>
	/// The button at defButtonIdx (1 to 3) gets tab index 1 and takes focus first; the others get
	/// 2, 3 and 4 by position. results needs at least as many entries as buttons. For example,
	/// three buttons 75 wide add 75 + 80 + 80 = 235 to buttonBarWidth.
	/// </summary>
	public void LayoutButtons(string[] buttons, DialogResult[] results, int defButtonIdx)
	{
		if (buttons == null)
			throw new ArgumentNullException("buttons", "Buttons must not be null");

		if (buttons.Length == 0 || buttons.Length > 3)
			throw new ArgumentException("Buttons count must between 1 and 3");

		buttonBarWidth += SetButton(btn1, buttons[0], defButtonIdx == 1 ? 1 : 2, results[0]);
		if (buttons.Length > 1)
			buttonBarWidth += SetButton(btn2, buttons[1], defButtonIdx == 2 ? 1 : 3, results[1]) + BtnG;
		if (buttons.Length > 2)
			buttonBarWidth += SetButton(btn3, buttons[2], defButtonIdx == 3 ? 1 : 4, results[2]) + BtnG;
	}

	private static int SetButton(Button btn, string text, int idx, DialogResult result)
	{
		btn.Text = text;
		btn.Visible = true;
		btn.TabIndex = idx;
		btn.DialogResult = result;
		return btn.Size.Width;
	}

	public void ShowOption(string text)
	{
		ShowOptionChecked(text, false);
	}

	public void ShowOptionChecked(string text, bool value)
	{
		cbCheck.Visible = true;
		cbCheck.Text = text;
		cbCheck.Checked = value;

		// The checkbox shares the button row at its left, so its width plus CheckG counts toward
		// the row's minimum width.
		buttonBarWidth += cbCheck.Size.Width + CheckG;
	}

	private void Dialog_Load(object sender, EventArgs e)
	{
		if (btn1.Visible == false)
		{
			// With no buttons configured, one button with an OK result is added so the dialog can
			// still be closed.
			ConfigureButtons(new string[] { "确定" }, new DialogResult[] { DialogResult.OK });
		}
		// A 32 pixel margin is added to the row width before sizing.
		buttonBarWidth += 32;

		AdjustWindowSize();
		AdjustButtonLayout();
	}

	private void AdjustWindowSize()
	{
		Point labTextLoc = labText.Location;

		int width = labTextLoc.X + labText.Size.Width + TextLeftG;
		width = width > buttonBarWidth ? width : buttonBarWidth;

		// The designer height already holds the button row below btn2's top, so adding text bottom
		// minus btn2 top plus TextBottomG leaves room for the text. For example, text bottom 28,
		// btn2 top 111 and height 149 give 28 - 111 + 149 + 30 = 96, so the 149 floor wins.
		int height = (labText.Location.Y + labText.Size.Height) - btn2.Location.Y + ClientSize.Height + TextBottomG;

		// The current client size is a floor, so the dialog can grow but not shrink below its
		// designer size of 485 by 149.
		int widthMin = this.ClientSize.Width > minWidth ? this.ClientSize.Width : minWidth;
		int heightMin = this.ClientSize.Height > minHeight ? this.ClientSize.Height : minHeight;

		Size size = new Size();
		size.Width = width > widthMin ? width : widthMin;
		size.Height = height > heightMin ? height : heightMin;

		this.ClientSize = size;
	}

	private void AdjustButtonLayout()
	{
		Rectangle rectClientWin = this.ClientRectangle;
		// Start TextLeftG in from the right edge and step left by each visible button's width plus
		// BtnG; btn1 is always placed because Dialog_Load ensures it is shown.
		int xPos = rectClientWin.Width - TextLeftG;
		int yPos = btn1.Location.Y;

		// Place buttons from right to left: 3 > 2 > 1
		if (btn3.Visible)
		{
			xPos -= btn3.Size.Width;
			btn3.Location = new Point(xPos, yPos);
			xPos -= BtnG;
		}

		if (btn2.Visible)
		{
			xPos -= btn2.Size.Width;
			btn2.Location = new Point(xPos, yPos);
			xPos -= BtnG;
		}

		xPos -= btn1.Size.Width;
		btn1.Location = new Point(xPos, yPos);

		if (cbCheck.Visible)
		{
			// The checkbox keeps its row but aligns with the left content margin.
			cbCheck.Location = new Point(TextLeftG, cbCheck.Location.Y);
		}
	}

	private Icon icon;

	protected override void OnPaint(PaintEventArgs e)
	{
		// The icon is painted at the top-left gap instead of being held by a control.
		if (icon != null)
			e.Graphics.DrawIconUnstretched(icon, new Rectangle(TextLeftG, TextTopG, icon.Width, icon.Height));

		base.OnPaint(e);
	}

	public bool OptionChecked { get { return cbCheck.Checked; } }

	private ButtonChoice result;

	public ButtonChoice Result { get { return result; } }


	private void Button_Click(object sender, EventArgs e)
	{
		if (sender == btn1)
			result = ButtonChoice.First;
		else if (sender == btn2)
			result = ButtonChoice.Second;
		else if (sender == btn3)
			result = ButtonChoice.Third;

		// Buttons with a DialogResult close the form through WinForms; those with None are closed
		// here.
		if (((Button)sender).DialogResult == DialogResult.None)
			Close();
	}

	/// <summary>
	/// 清理所有正在使用的资源。
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing && (components != null))
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

    /// <summary>
    /// btn1 is also the CancelButton, so pressing Escape clicks it and records First.
    /// </summary>
    private void InitializeComponent()
    {
        var resources = new System.ComponentModel.ComponentResourceManager(typeof(MessageDialog));
        cbCheck = new CheckBox();
        btn1 = new Button();
        btn2 = new Button();
        labText = new Label();
        btn3 = new Button();
        SuspendLayout();

        //
        // cbCheck
        //
        cbCheck.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        cbCheck.AutoSize = true;
        cbCheck.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
        cbCheck.Location = new Point(12, 114);
        cbCheck.Name = "checkBox";
        cbCheck.Size = new Size(152, 20);
        cbCheck.TabIndex = 22;
        cbCheck.Text = "MessageBox CheckBox";
        cbCheck.UseVisualStyleBackColor = true;
        cbCheck.Visible = false;

        //
        // btn1
        //
        btn1.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btn1.AutoSize = true;
        btn1.DialogResult = DialogResult.Cancel;
        btn1.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
        btn1.Location = new Point(236, 111);
        btn1.Name = "btn1";
        btn1.Size = new Size(75, 26);
        btn1.TabIndex = 5;
        btn1.Text = "Btn1";
        btn1.UseVisualStyleBackColor = true;
        btn1.Visible = false;
        btn1.Click += new EventHandler(Button_Click);

        //
        // btn2
        //
        btn2.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btn2.AutoSize = true;
        btn2.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
        btn2.Location = new Point(317, 111);
        btn2.Name = "btn2";
        btn2.Size = new Size(75, 26);
        btn2.TabIndex = 6;
        btn2.Text = "Btn2";
        btn2.UseVisualStyleBackColor = true;
        btn2.Visible = false;
        btn2.Click += new EventHandler(Button_Click);

        //
        // labText
        //
        labText.AutoSize = true;
        labText.Font = new Font("Microsoft Sans Serif", 11.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
        labText.Location = new Point(58, 10);
        labText.Name = "labText";
        labText.Size = new Size(77, 18);
        labText.TabIndex = 19;
        labText.Text = "Your message";
        labText.TextAlign = ContentAlignment.TopCenter;

        //
        // btn3
        //
        btn3.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btn3.AutoSize = true;
        btn3.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
        btn3.Location = new Point(398, 111);
        btn3.Name = "btn3";
        btn3.Size = new Size(75, 26);
        btn3.TabIndex = 7;
        btn3.Text = "Btn3";
        btn3.UseVisualStyleBackColor = true;
        btn3.Visible = false;
        btn3.Click += new EventHandler(Button_Click);

        //
        // MessageDialog
        //

        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btn1;
        ClientSize = new Size(485, 149);
        ControlBox = false;
        Controls.Add(btn3);
        Controls.Add(cbCheck);
        Controls.Add(btn1);
        Controls.Add(btn2);
        Controls.Add(labText);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        Icon = ((Icon)(resources.GetObject("gnome_system_gtk_deshop_info.ico")));
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "MessageBox";
        StartPosition = FormStartPosition.CenterScreen;
        Text = "Demo";
        Load += Dialog_Load;
        ResumeLayout(false);
        PerformLayout();
    }
}
