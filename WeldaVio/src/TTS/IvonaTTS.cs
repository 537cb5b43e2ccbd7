/*
 * Wraps a native text-to-speech engine that turns text into a mono 16-bit PCM WAV file plus
 * per-word timing marks. Initialize decrypts an embedded byte array and passes the UTF-8 bytes of
 * the result to the engine constructor. Synthesize then loads a voice library, streams audio
 * chunks and maps each word mark from UTF-8 byte offsets to character offsets. The WAV file is
 * built by riffInit, which writes a header with a zero data length, and by riffAppend, which
 * patches the length fields after every chunk. The engine and both status flags are static, so
 * every object shares them, and Initialize must run before Synthesize.
 */
using nivonatts;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace WeldaVio.TTS
{
	class IvonaTTS : IDisposable
	{
		#region Private variables

		/// <summary>
		/// Format tag 1 marks uncompressed PCM in the WAV fmt chunk; NUM_CHANNELS makes the output
		/// mono and sets the byte rate and block align.
		/// </summary>
		private const short RIFF_FORMAT_PCM = 1;
		private const short NUM_CHANNELS = 1;
		/// <summary>
		/// Password handed to DecryptBytes, which derives both the key and the IV from it.
		/// </summary>
		private const string _certificatePassword = "<CERTIFICATE_PASSWORD>";

		private bool _disposed;
		private string _appPath;
		private string _ivonaPath;
		/// <summary>
		/// Shared by all objects: Initialize creates it and Close disposes it and sets it to null.
		/// </summary>
		private static NIvonaInstance _instance;
		/// <summary>
		/// Set true just before streaming starts and cleared when the chunk loop ends or Synthesize
		/// exits by any path; Close and Synthesize poll it to wait for a running synthesis.
		/// </summary>
		static private bool _synthesizing = false;
		/// <summary>
		/// Checked before each chunk is synthesized; Synthesize resets it before each run, and a
		/// run that sees it set returns null.
		/// </summary>
		static private bool _cancelled = false;
		/// <summary>
		/// The constructor prefixes this with the engine folder to give a full path.
		/// </summary>
		static private string _certificateFilename = "garvetec_ivona.cert";

		/// <summary>
		/// Decrypted by Initialize; the resulting string goes to the engine as UTF-8 bytes.
		/// </summary>
		private byte[] _byteCertificate =
		{	/* encrypted certificate placeholder */
		};

		#endregion

		public IvonaTTS()
		{
			// CodeBase is a file URI, so Uri.LocalPath turns it into a file system path whose
			// directory is the application folder; voice libraries are looked up in its engine
			// subfolder.
			var codeBase = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
			var localPath = new Uri(codeBase).LocalPath;
			_appPath = Path.GetDirectoryName(localPath);
			_ivonaPath = Path.Combine(_appPath, "Ivona");
			_certificateFilename = Path.Combine(_ivonaPath, _certificateFilename);
		}

		/// <summary>
		/// The finalizer passes false, so it only marks the object disposed and never touches the
		/// shared engine.
		/// </summary>
		~IvonaTTS()
		{
			Dispose(false);
		}

		public void Initialize()
		{
			// DecryptBytes returns null on failure, and Encoding.GetBytes then throws
			// ArgumentNullException, so a wrong password or corrupt data surfaces here.
			var tempCertPath = DecryptBytes(_byteCertificate, _certificatePassword);
			byte[] certPath = System.Text.Encoding.UTF8.GetBytes(tempCertPath);
			_instance = new NIvonaInstance(certPath);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// _disposed makes repeated calls harmless; Close runs only on an explicit Dispose.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					Close();
				}
				_disposed = true;
			}
		}

		public void Close()
		{
			// Sets the cancel flag, which Synthesize checks between chunks, and waits until the
			// running synthesis has stopped using the engine.
			if (_synthesizing)
			{
				// Unlike the wait in Synthesize, this loop has no limit.
				CancelSynthesis();
				while (_synthesizing)
					System.Threading.Thread.Sleep(10);
			}
			if (_instance != null)
			{
				_instance.Dispose();
				_instance = null;
			}
		}

		/// <summary>
		/// Returns the output path, word marks and text, or null if a running synthesis doesn't
		/// stop within about a second, the file can't be opened, the run is cancelled, or any
		/// exception occurs. The voice DLL is named "voice_" + voice + ".dll" in the engine folder.
		/// </summary>
		public TTSResult Synthesize(string voice, string voxFilename, string text, int prosodyRate, string outputFile)
		{
			// Bounds both retry loops: the counter reaches 11 after ten 100 ms sleeps, so each
			// wait gives up after about one second.
			var maxCount = 10;
            int counter = 0;
            if (_synthesizing)
            {
                CancelSynthesis();
                while (_synthesizing)
                {
                    counter++;
                    if (counter > maxCount)
                    {
                        return null;
                    }
                    System.Threading.Thread.Sleep(100);
                }
            }
            // Cleared only after the earlier run has stopped, so the cancel sent to it doesn't
            // also abort this run.
            _cancelled = false;
            counter = 0;
            FileStream fs = null;
            while(true)
            {
                try
                {
                    // An IOException such as a file still held by another reader is retried; any
                    // other failure, such as an invalid path or denied access, returns null at
                    // once.
                    fs = new FileStream(outputFile, FileMode.Create, FileAccess.ReadWrite);
                }
                catch(IOException)
                {
                    counter++;
                    if (counter > maxCount)
                    {
                        return null;
                    }
                    System.Threading.Thread.Sleep(100);
                    continue;
                }
                catch(Exception)
                {
                    return null;
                }
                break;
            }
            // fs is never null past this point, because every path that fails to open it has
            // already returned.
            NIvonaVoice voiceWrapper = null;
			try
			{
                voiceWrapper = new NIvonaVoice(_instance, System.IO.Path.Combine(_ivonaPath, ("voice_" + voice + ".dll")), voxFilename);
                // The rate drives the WAV header, each synth call and the conversion of sample
                // counts to seconds.
                int mySamplerate = voiceWrapper.getSampleRate();
				voiceWrapper.setIntParam("volume", 99);

                // Maps prosodyRate onto dur_stretch with two lines: below 100, v = 138 - 0.78*rate
                // (50 gives 99, 80 gives 76); from 100 up, v = 120 - 0.6*rate (100 gives 60, 150
                // gives 30). Rate 99 gives 61, so the lines nearly meet at 100. Rate 0 gives 138
                // and is capped to 99 below; no lower cap is applied.
                int v;
                if (prosodyRate < 100)
                {
                    const double m = -.78;
                    const double y = 99 - 50 * m;
                    v = (int)Math.Round((prosodyRate * m) + y);
                }
                else
                {
                    const double m = -.60;
                    const double y = 60 - 100 * m;
                    v = (int)Math.Round((prosodyRate * m) + y);
                }
                
                if (v > 99)
                {
                    v = 99;
                }
                voiceWrapper.setIntParam("dur_stretch", v);

                _synthesizing = true;
                var streamer = new NIvonaStreamer(voiceWrapper, text, -1f);

                // reserve file space for RIFF header and initialize wave parameters
                riffInit(fs, mySamplerate);

                var ttsStartMarkList = new List<TTSMark>();
                int size = 0;
                int i = 0;

                //create a list of byte offsets so that indexs can be adjusted from byte indexes to character indexes
                int[] byteOffsets = GetByteOffsets(text);

                // Each pass synthesizes one chunk, records its word marks and appends its samples;
                // it ends when synth returns null or a cancel arrives.
                while (!_cancelled)
                {
                    NIvonaWave wave = streamer.synth(mySamplerate);
                    if (wave == null)
                        break;
                    var marks = wave.getMarks();
                    for (int j = 0; j < marks.Length; j++)
                    {

                        if (marks[j].getType() == NIvonaBoundaryMark.Type.WORD)
                        {
                            var ttsStartMark = new TTSMark();
                            // The engine reports UTF-8 byte offsets, and the end offset is treated
                            // as one past the word's last byte. For "héllo" (6 bytes), start 0 and
                            // end 6 give byteOffsets[0] = 0 and byteOffsets[5] = 4, so the length
                            // is 5 characters.
                            ttsStartMark.TextIndex = byteOffsets[marks[j].getStartTextOffset()];
                            ttsStartMark.TextLength = byteOffsets[marks[j].getEndTextOffset() - 1] - ttsStartMark.TextIndex + 1;
                            // size holds the samples written by earlier chunks, so this is an
                            // absolute time: at 22050 Hz, size 44100 plus offset 11025 gives 2.5
                            // s.
                            ttsStartMark.AudioTime = ((float) marks[j].getSampleOffset() + (float) size) / mySamplerate;
                            if (i > 0)
                            {
                                // A word lasts until the next word starts, so any pause after it
                                // counts toward its duration.
                                ttsStartMarkList[i - 1].AudioDuration = ttsStartMark.AudioTime - ttsStartMarkList[i - 1].AudioTime;
                            }
				            ttsStartMarkList.Add(ttsStartMark);
                            i++;
                        }
                    }

                    // Buffer.BlockCopy copies the shorts in machine byte order, which matches the
                    // little-endian WAV layout on little-endian hosts.
                    short[] samples = wave.getSamples();
                    byte[] bytes = new byte[samples.Length * 2];
                    Buffer.BlockCopy(samples, 0, bytes, 0, samples.Length * 2);
                    riffAppend(fs, bytes, (uint) samples.Length);
                    size += samples.Length;
                }

                _synthesizing = false;
                // Count always equals i here, so this runs whenever any mark exists; the last word
                // has no successor and lasts until the end of the audio.
                if(ttsStartMarkList.Count() > 0 && (ttsStartMarkList.Count() > (i - 1)))
                {
                    ttsStartMarkList[i - 1].AudioDuration = ((float)size) / mySamplerate - ttsStartMarkList[i - 1].AudioTime;
                }
                fs.Close();
                streamer.stop();
                streamer.Dispose();
                if(!_cancelled)
                {
                    return new TTSResult { Path = outputFile, Marks = ttsStartMarkList, Text = text};
                }
                else
                {
                    return null;
                }
			}
			catch (Exception ex)
			{
				// Exceptions are logged, and after the finally block the method returns null.
				Console.WriteLine("TTS exception: " + ex);
			}
			finally
			{
				// Cleared and closed on every way out, so a failed synthesis neither blocks the
				// next one nor keeps the output file locked.
				_synthesizing = false;
				fs.Close();
				if (voiceWrapper != null)
				{
					voiceWrapper.Dispose();
				}
			}
			return null;
		}

		public void CancelSynthesis()
		{
			// Only sets the flag; the loop stops before its next chunk, and that run returns null.
			_cancelled = true;
		}

        //get a list of indexes where the byte you want is. Usage: list[indexInQuestion] where indexInQuestion is the index in the text which were asking as a byte index.
        //the value at index in question will be the corresponding character index.
        private int[] GetByteOffsets(string text)
        {
            // Continuation bytes (10xxxxxx) don't start a character, so each one raises the shift
            // and maps to the same index as its lead byte: for "é", C3 A9 gives 0 and 0.
            byte[] textBytes = System.Text.Encoding.UTF8.GetBytes(text);
            int[] byteOffsets = new int[textBytes.Length];
            int byteShiftAmount = 0;
            for (int i = 0; i < textBytes.Length; i++)
            {
                if ((textBytes[i] & 0xc0) == 0x80)
                {
                    //previous character(s) was a multibyte long. If this character is a multibyte long we need to increment the shift amount
                    byteShiftAmount++;
                }
                byteOffsets[i] = i - byteShiftAmount;
            }
            return byteOffsets;
        }

        /// <summary>
        /// Decodes the four tag bytes as ASCII and compares them with the expected chunk name.
        /// </summary>
        private static bool IsEqual(string s, byte[] data)
        {
            ASCIIEncoding encoding = new ASCIIEncoding();
            var dataString = encoding.GetString(data);
            return (dataString == s);
        }

		/// <summary>
		/// Re-reads the header on every call and returns -1 without writing if a tag doesn't match.
		/// The data chunk is assumed to follow the fmt chunk directly, so with riffInit's 16-byte
		/// fmt the data tag sits at 36 and its size at 40.
		/// </summary>
		private static int riffAppend(FileStream fs, byte[] samples, uint iNumSamples)
		{
			fs.Seek(0, SeekOrigin.Begin);

			byte[] bytes = new byte[4];
			// "RIFF"
			if (fs.Read(bytes, 0, 4) != 4 || !IsEqual("RIFF", bytes))
			{
				return -1;
			}
			// file length
			fs.Read(bytes, 0, 4);
			uint fileSize = BitConverter.ToUInt32(bytes, 0);
			// "WAVE"
			if (fs.Read(bytes, 0, 4) != 4 || !IsEqual("WAVE", bytes))
			{
				return -1;
			}
			// "fmt "
			if (fs.Read(bytes, 0, 4) != 4 || !IsEqual("fmt ", bytes))
			{
				return -1;
			}
			// read length of fmt
			long dataOffset = 0;
			if (fs.Read(bytes, 0, 4) == 4)
			{
				dataOffset = fs.Position + BitConverter.ToInt32(bytes, 0);
			}
			// "data"
			fs.Seek(dataOffset, SeekOrigin.Begin);
			if (fs.Read(bytes, 0, 4) != 4 || !IsEqual("data", bytes))
			{
				return -1;
			}
			// data length
			fs.Read(bytes, 0, 4);
			uint dataSize = BitConverter.ToUInt32(bytes, 0);
			uint iSampleSize = 2 * iNumSamples;
			// write data
			fs.Seek(8 + fileSize, SeekOrigin.Begin);
			fs.Write(samples, 0, samples.Length);
			// update header
			fileSize += iSampleSize;
			dataSize += iSampleSize;
			// file size
			fs.Seek(4, SeekOrigin.Begin);
			fs.Write(BitConverter.GetBytes(fileSize), 0, 4);
			// data size
			fs.Seek(4 + dataOffset, SeekOrigin.Begin);
			fs.Write(BitConverter.GetBytes(dataSize), 0, 4);

			return 0;
		}

		/// <summary>
		/// Writes a 44-byte header at the stream's current position, which is the start of a newly
		/// created file; 36 is 44 minus the 8 bytes the RIFF size excludes. At 22050 Hz mono, the
		/// byte rate is 44100 and the block align is 2.
		/// </summary>
		private void riffInit(FileStream fs, int iSampleRate)
		{
			ASCIIEncoding encoding = new ASCIIEncoding();

			// write basic header

			// "RIFF"
			fs.Write(encoding.GetBytes("RIFF"), 0, 4);

			// size of whole file, to be updated later
			fs.Write(BitConverter.GetBytes(36), 0, 4);

			// "WAVE"
			fs.Write(encoding.GetBytes("WAVE"), 0, 4);

			// fmt chunk:
			// signature "fmt "
			fs.Write(encoding.GetBytes("fmt "), 0, 4);
			// size of format chunk
			fs.Write(BitConverter.GetBytes(16), 0, 4);
			// format (16-bit PCM)
			fs.Write(BitConverter.GetBytes(RIFF_FORMAT_PCM), 0, 2);
			// number of channels
			fs.Write(BitConverter.GetBytes(NUM_CHANNELS), 0, 2);
			// samples rate
			fs.Write(BitConverter.GetBytes(iSampleRate), 0, 4);
			// data stream rate
			fs.Write(BitConverter.GetBytes(iSampleRate * 2 * NUM_CHANNELS), 0, 4);
			// A number representing the BlockAlign for this file..  
			fs.Write(BitConverter.GetBytes(2 * NUM_CHANNELS), 0, 2);
			// Bits per Sample
			fs.Write(BitConverter.GetBytes((short)16), 0, 2);

			// data chunk:
			// signature "data"
			fs.Write(encoding.GetBytes("data"), 0, 4);
			// size of data, to be updated later
			fs.Write(BitConverter.GetBytes(0), 0, 4);
		}

		#region Utility functions

		/// <summary>
		/// Encrypts a text file's UTF-8 bytes with Rijndael using a 256-bit block. The key and then
		/// the IV are drawn in that order from PBKDF2 over the password, salted with the password's
		/// MD5 hash and run for 10000 iterations. Errors are printed, not thrown.
		/// </summary>
		private void EncryptFile(string inputFile, string outputFile, string password)
		{
			try
			{
				string testString = File.ReadAllText(inputFile);
				byte[] inputBytes = Encoding.UTF8.GetBytes(testString);
				byte[] passwordBytes = System.Security.Cryptography.MD5.Create().ComputeHash(Encoding.ASCII.GetBytes(password));
				System.Security.Cryptography.Rfc2898DeriveBytes passwordBytesDerived = new System.Security.Cryptography.Rfc2898DeriveBytes(password, passwordBytes, 10000);

				System.Security.Cryptography.RijndaelManaged rijndael = new System.Security.Cryptography.RijndaelManaged();
				rijndael.BlockSize = 256;

				byte[] key = passwordBytesDerived.GetBytes(rijndael.KeySize / 8);
				byte[] iv = passwordBytesDerived.GetBytes(rijndael.BlockSize / 8);

				rijndael.Key = key;
				rijndael.IV = iv;

				byte[] outputBytes = null;

				using (System.IO.MemoryStream msOutput = new System.IO.MemoryStream())
				{
					using (System.Security.Cryptography.CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(msOutput, rijndael.CreateEncryptor(), System.Security.Cryptography.CryptoStreamMode.Write))
					{
						cryptoStream.Write(inputBytes, 0, inputBytes.Length);
					}
					outputBytes = msOutput.ToArray();
				}

				System.IO.FileStream fs = new System.IO.FileStream(outputFile, System.IO.FileMode.Create, System.IO.FileAccess.Write);
				fs.Write(outputBytes, 0, outputBytes.Length);
				fs.Close();
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
		}

		/// <summary>
		/// Mirrors EncryptFile, drawing the key and IV in the same order so they match. A wrong
		/// password or corrupt input usually fails when the CryptoStream is disposed, and the
		/// method returns null.
		/// </summary>
		private string DecryptFile(string inputFile, string password)
		{
			try
			{

				byte[] inputBytes = File.ReadAllBytes(inputFile);
				byte[] passwordBytes = System.Security.Cryptography.MD5.Create().ComputeHash(Encoding.ASCII.GetBytes(password));
				System.Security.Cryptography.Rfc2898DeriveBytes passwordBytesDerived = new System.Security.Cryptography.Rfc2898DeriveBytes(password, passwordBytes, 10000);

				System.Security.Cryptography.RijndaelManaged rijndael = new System.Security.Cryptography.RijndaelManaged();
				rijndael.BlockSize = 256;

				byte[] key = passwordBytesDerived.GetBytes(rijndael.KeySize / 8);
				byte[] iv = passwordBytesDerived.GetBytes(rijndael.BlockSize / 8);

				rijndael.Key = key;
				rijndael.IV = iv;

				byte[] outputBytes = null;

				using (System.IO.MemoryStream msOutput = new System.IO.MemoryStream())
				{
					using (System.Security.Cryptography.CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(msOutput, rijndael.CreateDecryptor(), System.Security.Cryptography.CryptoStreamMode.Write))
					{
						cryptoStream.Write(inputBytes, 0, inputBytes.Length);
					}
					outputBytes = msOutput.ToArray();
				}

				return Encoding.UTF8.GetString(outputBytes);
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
				return null;
			}
		}

		/// <summary>
		/// Same derivation as DecryptFile but for an in-memory array; Initialize relies on it and
		/// gets null on any failure.
		/// </summary>
		private string DecryptBytes(byte[] inputBytes, string password)
		{
			try
			{
				byte[] passwordBytes = System.Security.Cryptography.MD5.Create().ComputeHash(Encoding.ASCII.GetBytes(password));
				System.Security.Cryptography.Rfc2898DeriveBytes passwordBytesDerived = new System.Security.Cryptography.Rfc2898DeriveBytes(password, passwordBytes, 10000);

				System.Security.Cryptography.RijndaelManaged rijndael = new System.Security.Cryptography.RijndaelManaged();
				rijndael.BlockSize = 256;

				byte[] key = passwordBytesDerived.GetBytes(rijndael.KeySize / 8);
				byte[] iv = passwordBytesDerived.GetBytes(rijndael.BlockSize / 8);

				rijndael.Key = key;
				rijndael.IV = iv;

				byte[] outputBytes = null;

				using (System.IO.MemoryStream msOutput = new System.IO.MemoryStream())
				{
					using (System.Security.Cryptography.CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(msOutput, rijndael.CreateDecryptor(), System.Security.Cryptography.CryptoStreamMode.Write))
					{
						cryptoStream.Write(inputBytes, 0, inputBytes.Length);
					}
					outputBytes = msOutput.ToArray();
				}

				return Encoding.UTF8.GetString(outputBytes);
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
				return null;
			}
		}

		#endregion
	}
}
