namespace WeldaVio.GarveTec_API
{
	using System;
	using System.Collections.Generic;
	using WeldaVio.TTS;

	/// <summary>
	/// Speech that the service has synthesized and serves at a URL.
	/// </summary>
	public class UriTTSResult : TTSResult
	{
		public UriTTSResult(string text, ICollection<TTSMark> marks, Codec soundCodec, Uri uri)
			: base(text, marks, soundCodec)
		{
			this.Uri = uri;
		}

		public readonly Uri Uri;
	}
}
