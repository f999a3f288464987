using System;
using System.Drawing;
using System.Windows.Forms;
using AsyncClient;
using AsyncClient.DataTypes.Full;
using UGFileView;

namespace WELVATOR.UserForms
{
  public partial class UGHyperLinkForm : UGForm
  {

    public UGHyperLinkForm(UserForm form, Icon ic, string caption) : base(form, ic, caption)
    {
      InitializeComponent();
      CreateFormAppearence();
    }

    public UGHyperLinkForm(UserForm form, Icon ic, string caption, Icon body_icon) : this(form, ic, caption)
    {
      // Both images get their own bitmap copy.
      iconBox.Image = body_icon.ToBitmap();
      iconBox.InitialImage = body_icon.ToBitmap();
    }

    /// <summary>
    /// With openLinkText the link opens the address it shows rather than the review page.
    /// </summary>
    public UGHyperLinkForm(UserForm form, Icon ic, string caption, bool openLinkText, Icon body_icon) : this(form, ic, caption, body_icon)
    {
      _openLinkText = openLinkText;
    }

    private readonly bool _openLinkText;

    public override void CreateFormAppearence()
    {
      int spacerWidth = 12;
      int biggestWidth = 0; // the width of the form client area
      int biggestHeight = 0; // height of the form client area
      lPhone.Visible=lPhoneNum.Visible=false;
      lEmail.Visible=false;
      hlEmail.Visible=false;
      Font f = Font;
      float ptSize = f.SizeInPoints;

      // get a pointer to the default graphics to calculate the font size dimentions:
      Graphics tmpGraphics = CreateGraphics();

      // convert conrol label text from the downloaded form to UGHyperLinkForm:
      AsyncClient.DataTypes.Full.Control c = m_form.Controls[0];

      // A zero MaximumSize removes the width cap, so the label text stays on unwrapped lines and
      // the label's width alone sets the form width.
      simpleLabel.MaximumSize=new Size(0,0);
      simpleLabel.Text=c.Text;
      simpleLabel.AutoSize=true;

      // set the width for the calculated largest length for creating the client area:
      biggestWidth=simpleLabel.Left + simpleLabel.Width + spacerWidth;

      // place the hyperlink below the simple label, separated by the spacing width:
      hyperLink.Top=simpleLabel.Top + simpleLabel.Height + spacerWidth;

      // reposition the "On Line:" label in line with the hyperlink:
      lOnline.Top=hyperLink.Top;

      c=m_form.Controls[1];
      // The link is measured here rather than auto-sized so that its width counts toward the form
      // width before layout runs.
      SizeF sizeF = tmpGraphics.MeasureString(c.Text, Font);
      hyperLink.Width=(int)Math.Ceiling(sizeF.Width);
      hyperLink.Height=(int)Math.Ceiling(sizeF.Height);
      hyperLink.Text=c.Text;

      // get the width of the hyperlink and make that the wider
      // width of the form if it's wider than the simple label:
      if(hyperLink.Left + (int)sizeF.Width + spacerWidth > biggestWidth)
      {
        // The test truncates the width but this assignment rounds up, so a fractional width just
        // over the limit can still be left at the smaller size.
        biggestWidth=hyperLink.Left + (int)Math.Ceiling(sizeF.Width) + spacerWidth;
      }

      // Room is left below the content for the OK button plus two spacers; the button is
      // bottom-right anchored, so it follows the resized client area.
      biggestHeight=hyperLink.Top + hyperLink.Height + okButton.Height + spacerWidth*2;

      // reset the second available control collection
      // made to accept the support phone number and the
      // support email address:
      int spacer=3;
      // Phone and e-mail rows appear only when exactly five controls arrive; index 2 is skipped
      // and indexes 3 and 4 feed the number and address. Any other count leaves the rows hidden
      // and the form sized to the link.
      if (m_form.Controls.Count==5)
      {
        // make them visible:
        lPhone.Visible=
        lPhoneNum.Visible=
        lEmail.Visible=
        hlEmail.Visible=true;

        lPhone.Top=hyperLink.Top + hyperLink.Height + spacer;
        lPhoneNum.Top=lPhone.Top;
        lPhoneNum.Text=m_form.Controls[3].Text;
        lEmail.Top=lPhone.Top + lPhone.Height + spacer;
        hlEmail.Top=lEmail.Top;
        hlEmail.Text=m_form.Controls[4].Text;
        biggestHeight=hlEmail.Top + hlEmail.Height + okButton.Height + spacerWidth*2;
      }

      // With FixedSingle borders and MinimumSize 360x205, the client area cannot shrink below that
      // minimum.
      SetClientSizeCore(biggestWidth, biggestHeight);
      tmpGraphics.Dispose();
      tmpGraphics=null;

    } // endmethod CreateFormAppearence()


    private void okButton_Click(object sender, EventArgs e)
		{
			DialogResult=DialogResult.OK;
			Close();
		}

		private void hyperLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// The link text comes from the downloaded form, but a click always opens
			// UGStrings.NdrUrl, unless the form was made to open the link's own address.
			System.Diagnostics.Process.Start(_openLinkText ? hyperLink.Text : UGStrings.NdrUrl);
		}

    private void hlEmail_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      System.Diagnostics.Process.Start("mailto:" + hlEmail.Text);
    }

  } // end class UGHyperLinkForm
} // end namespace WELVATOR.UserForms
