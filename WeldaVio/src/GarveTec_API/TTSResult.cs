/*
 * Base for text-to-speech results holding the text, its marks and the sound codec, with a dispose
 * pattern that subclasses extend by overriding Dispose(bool).
 */
namespace WeldaVio.GarveTec_API
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using System.ServiceModel;
	using WeldaVio.TTS;

	public abstract class TTSResult : IDisposable
	{
		public TTSResult(string text, ICollection<TTSMark> marks, Codec soundCodec)
		{
			this.Text = text;
			this._marks = marks;
			this.SoundCodec = soundCodec;
		}

		public readonly string Text;

		public ReadOnlyCollection<TTSMark> Marks
		{
			get
			{
				// Each read copies the marks into a new list, so the stored collection can't be
				// changed through this property.
				return this._marks.ToList().AsReadOnly();
			}
		}

		private readonly ICollection<TTSMark> _marks;

		public readonly Codec SoundCodec;

		protected bool _disposed = false;

		protected virtual void Dispose(bool disposing)
		{
			if (!this._disposed)
			{
				this._disposed = true;
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
		}
	}
}
