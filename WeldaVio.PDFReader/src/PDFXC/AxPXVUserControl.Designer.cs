namespace WeldaVio.PDFReader.PDFXC
{
  partial class AxPXVUserControl
  {
    private System.ComponentModel.IContainer components;

    public AxPDFXEdit.AxPXV_Control PdfControl;

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }

      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AxPXVUserControl));
      this.PdfControl = new AxPDFXEdit.AxPXV_Control();
      ((System.ComponentModel.ISupportInitialize)(this.PdfControl)).BeginInit();
      this.SuspendLayout();
      // 
      // PdfControl
      // 
      this.PdfControl.Dock = System.Windows.Forms.DockStyle.Fill;
      this.PdfControl.Enabled = true;
      this.PdfControl.Location = new System.Drawing.Point(0, 0);
      this.PdfControl.Name = "PdfControl";
      this.PdfControl.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("PdfControl.OcxState")));
      this.PdfControl.Size = new System.Drawing.Size(500, 500);
      this.PdfControl.TabIndex = 0;
      // 
      // AxPXVUserControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.PdfControl);
      this.Name = "AxPXVUserControl";
      this.RightToLeft = System.Windows.Forms.RightToLeft.No;
      this.Size = new System.Drawing.Size(500, 500);
      ((System.ComponentModel.ISupportInitialize)(this.PdfControl)).EndInit();
      this.ResumeLayout(false);
    }
  }
}
