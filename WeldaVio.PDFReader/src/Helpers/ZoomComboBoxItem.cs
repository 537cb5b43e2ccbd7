/*
 * Combo box entry that carries a zoom level and zoom mode, and shows its text both as its
 * displayed content and as its string form.
 */
using WeldaVio.Xaml.Elements;
using PDFXEdit;

namespace WeldaVio.PDFReader.Helpers {
	public class ZoomComboBoxItem : WeldaVioComboBoxItem {

		public string Text { get; }
		public PXV_ZoomMode ZoomMode { get; }
		public double ZoomLevel { get; }

		public ZoomComboBoxItem(string text, double level, PXV_ZoomMode mode) {
			Text = text;
			ZoomMode = mode;
			ZoomLevel = level;
			Content = text;
		}

		public override string ToString() {
			return Text;
		}
	}
}
