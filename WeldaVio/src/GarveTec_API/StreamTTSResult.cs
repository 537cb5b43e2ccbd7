namespace WeldaVio.GarveTec_API
{
	using System.Collections.Generic;
	using System.IO;
	using WeldaVio.TTS;

	/// <summary>
	/// Speech synthesized locally into a stream, which the result owns.
	/// </summary>
	public class StreamTTSResult : TTSResult
	{
		public StreamTTSResult(string text, ICollection<TTSMark> marks, Codec soundCodec, Stream stream)
			: base(text, marks, soundCodec)
		{
			this.Stream = stream;
		}

		public readonly Stream Stream;

		protected override void Dispose(bool disposing)
		{
			if (!this._disposed && disposing)
			{
				this.Stream.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
