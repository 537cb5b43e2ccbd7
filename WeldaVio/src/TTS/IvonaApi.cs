/*
 * Wraps a native speech engine to turn text into an in-memory mono 16-bit PCM WAVE stream plus
 * word timing marks. Synthesize builds an engine instance from a certificate decrypted once in the
 * static constructor, then pulls audio in chunks of a tenth of a second. Each chunk's samples go
 * through RiffAppend, which rewrites the RIFF and data sizes in the header, and each chunk's word
 * boundaries become marks. Two static flags are shared by every instance: a new call cancels a
 * running one and waits briefly for it to stop.
 */
using nivonatts;
using System;
using System.Linq;
using System.IO;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace WeldaVio.TTS
{
    public class IvonaApi
    {
        /// <summary>
        /// Set for the whole of a run and cleared in the finally block, so a failed run does not
        /// block the next caller.
        /// </summary>
        private static bool _synthesizing = false;
        /// <summary>
        /// Polled once per chunk by the synthesis loop; CancelSynthesis sets it and each new run
        /// resets it.
        /// </summary>
        private static bool _cancelled = false;

        private const string _certificatePassword = "CERTIFICATE_PASSWORD_PLACEHOLDER";
        private static readonly byte[] _byteCertificate;
        private static byte[] _byteCertificateEncrypted = new byte[] { 0x00 /* ENCRYPTED_CERTIFICATE_PLACEHOLDER */ };

        /// <summary>
        /// Has an empty body, but calling it runs the static constructor if it has not run yet, so
        /// the certificate is decrypted before the first synthesis.
        /// </summary>
        public static void Initialize()
        {
        }

        public GarveTec_API.TTSResult Synthesize(string voice, string voiceDllFilePath, string voxFilePath, string text, int prosodyRate)
        {
            int retryAttempts = 10;
            int synthesisWaitRetries = 0;

            // Waits up to 10 polls of 100 ms, about one second, for the earlier run to see the
            // cancel flag before giving up with an exception.
            if (_synthesizing)
            {
                CancelSynthesis();
                while (_synthesizing)
                {
                    synthesisWaitRetries++;
                    if (synthesisWaitRetries > retryAttempts)
                    {
                        throw new Exception("Max wait time for already running synthesis exceeded.");
                    }
                    Thread.Sleep(100);
                }
            }

            _cancelled = false;
            _synthesizing = true;

            Codec outputCodec;
            MemoryStream stream = new MemoryStream();
            List<TTSMark> ttsMarksList = new List<TTSMark>();

            NIvonaInstance ivInstance = null;
            NIvonaVoice ivVoice = null;
            NIvonaStreamer stream2 = null;
            try
            {
                ivInstance = new NIvonaInstance(_byteCertificate);
                ivVoice = new NIvonaVoice(ivInstance, voiceDllFilePath, voxFilePath);
                int iSampleRate = ivVoice.getSampleRate();

                ivVoice.setIntParam("volume", 99);

                // Maps the rate onto a duration stretch that shrinks as the rate grows, capped at
                // 99: a rate of 0 gives 197, capped to 99, and a rate of 100 gives about 59.7,
                // rounded to 60.
                int durStretch = Convert.ToInt32(Math.Min(99d, Math.Round(197.1221191 * Math.Pow(10d, -0.00519038675 * prosodyRate))));
                ivVoice.setIntParam("dur_stretch", durStretch);

                stream2 = new NIvonaStreamer(ivVoice, text, -1);

                // Writes the 44-byte header with zero data length; each RiffAppend call then
                // patches the lengths.
                RiffInit(stream, iSampleRate);

                int currentSampleOffset = 0;
                int currentMarkOffset = 0;
                // The engine reports text offsets in UTF-8 bytes, and this table turns them into
                // character indexes into text.
                int[] byteOffsets = GetByteOffsets(text);

                NIvonaWave w = null;
                // Each synth call asks for a tenth of a second of samples, so cancellation is seen
                // within one chunk.
                while (!_cancelled && (w = stream2.synth(iSampleRate / 10)) != null)
                {
                    NIvonaBoundaryMark[] marks = w.getMarks();

                    foreach (var m in marks)
                    {
                        if (m.getType() == NIvonaBoundaryMark.Type.WORD)
                        {
                            TTSMark mark = new TTSMark();
                            
                            mark.TextIndex = byteOffsets[m.getStartTextOffset()];
                            mark.TextLength = byteOffsets[m.getEndTextOffset() - 1] - mark.TextIndex + 1;
                            // Mark offsets count from the start of their own chunk, so the samples
                            // of earlier chunks are added: at 22050 Hz, a mark 1000 samples into a
                            // chunk that follows 4410 samples is at (1000 + 4410) / 22050, about
                            // 0.245 s.
                            mark.AudioTime = (float)(m.getSampleOffset() + (float)(currentSampleOffset)) / iSampleRate;

                            if (currentMarkOffset > 0)
                            {
                                // A word's duration is only known once the next word starts, so
                                // each new mark closes the one before it.
                                ttsMarksList[currentMarkOffset - 1].AudioDuration = mark.AudioTime - ttsMarksList[currentMarkOffset - 1].AudioTime;
                            }

                            ttsMarksList.Add(mark);
                            currentMarkOffset++;
                        }
                    }
                    Int16[] iSamples = w.getSamples();
                    byte[] byte_samples = new byte[iSamples.Length * 2];
                    Buffer.BlockCopy(iSamples, 0, byte_samples, 0, iSamples.Length * 2);
                    RiffAppend(stream, byte_samples, (uint)iSamples.Length);
                    currentSampleOffset = currentSampleOffset + iSamples.Length;
                }

                if (_cancelled)
                {
                    stream.Close();
                    return null;
                }

                _synthesizing = false;

                outputCodec = Codec.WAVE;

                // Runs when at least one mark exists; the last mark is given the time from its
                // start to the end of the audio.
                if (ttsMarksList.Count() > 0 && ttsMarksList.Count() > currentMarkOffset - 1)
                {
                    ttsMarksList[currentMarkOffset - 1].AudioDuration = ((float)currentSampleOffset / iSampleRate) - ttsMarksList[currentMarkOffset- 1].AudioTime;
                }
            }
            catch (Exception)
            {
                stream.Close();
                throw;
            }
            finally
            {
                if (ivVoice != null)
                {
                    ivVoice.Dispose();
                }
                if (ivInstance != null)
                {
                    ivInstance.Dispose();
                }
                _synthesizing = false;
            }

            // Rewinds the stream so the caller reads the WAVE from its header.
            stream.Position = 0;
            return new GarveTec_API.StreamTTSResult(text, ttsMarksList, outputCodec, stream);
        }

        public void CancelSynthesis()
        {
            _cancelled = true;
        }

        /// <summary>
        /// Maps each UTF-8 byte index to the code point it belongs to by subtracting the
        /// continuation bytes seen so far: "aé" encodes as 61 C3 A9 and yields [0, 1, 1].
        /// </summary>
        private int[] GetByteOffsets(string text)
        {
            byte[] utf8Array = Encoding.UTF8.GetBytes(text);
            int[] byteOffsets = new int[utf8Array.Length];
            int charCount = 0;
            for (int i = 0; i < utf8Array.Length; i++)
            {
                if ((utf8Array[i] & 0b11000000) == 0b10000000)
                {
                    charCount++;
                }

                byteOffsets[i] = i - charCount;
            }
            return byteOffsets;
        }

        private const short RIFF_FORMAT_PCM = 1;
        private const short NUM_CHANNELS = 1;

        bool IsEqual(string s, byte[] data)
        {
            ASCIIEncoding encoding = new ASCIIEncoding();
            return encoding.GetString(data) == s;
        }

        /// <summary>
        /// The first size is 36, the header length minus the 8 bytes of "RIFF" and the size field;
        /// byte rate and block align follow from one channel of 2-byte samples.
        /// </summary>
        private void RiffInit(Stream s, int iSampleRate)
        {
            ASCIIEncoding encoding = new ASCIIEncoding();
            s.Write(encoding.GetBytes("RIFF"), 0, 4);
            s.Write(BitConverter.GetBytes(36), 0, 4);
            s.Write(encoding.GetBytes("WAVE"), 0, 4);
            s.Write(encoding.GetBytes("fmt "), 0, 4);
            s.Write(BitConverter.GetBytes(16), 0, 4);
            s.Write(BitConverter.GetBytes(RIFF_FORMAT_PCM), 0, 2);
            s.Write(BitConverter.GetBytes(NUM_CHANNELS), 0, 2);
            s.Write(BitConverter.GetBytes(iSampleRate), 0, 4);
            s.Write(BitConverter.GetBytes(iSampleRate * 2), 0, 4); // byte rate
            s.Write(BitConverter.GetBytes(2), 0, 2); // block align
            s.Write(BitConverter.GetBytes(16), 0, 2);  // bits per sample
            s.Write(encoding.GetBytes("data"), 0, 4);
            s.Write(BitConverter.GetBytes(0), 0, 4);
        }

        /// <summary>
        /// Reads the header back to find where the data size field sits after the fmt chunk,
        /// appends the samples at the end, then updates both sizes; returns -1 if a chunk tag does
        /// not match and 0 otherwise.
        /// </summary>
        private int RiffAppend(Stream s, byte[] samples, uint iNumSamples)
        {
            s.Seek(0, SeekOrigin.Begin);
            byte[] data = new byte[4];
            if (s.Read(data, 0, 4) != 4 || !IsEqual("RIFF", data))
            {
                return -1;
            }

            s.Read(data, 0, 4);
            uint iRiffSize = BitConverter.ToUInt32(data, 0);

            if (s.Read(data, 0, 4) != 4 || !IsEqual("WAVE", data))
            {
                return -1;
            }

            if (s.Read(data, 0, 4) != 4 || !IsEqual("fmt ", data))
            {
                return -1;
            }
            long posData = 0;
            if (s.Read(data, 0, 4) == 4)
            {
                uint uChunkLen = BitConverter.ToUInt32(data, 0);
                // After the fmt length field the position is 20, so with a 16-byte fmt chunk
                // posData is 36 and the data size field is at 40.
                posData = s.Position + (int)uChunkLen;
            }
            s.Seek(posData, SeekOrigin.Begin);

            if (s.Read(data, 0, 4) != 4 || !IsEqual("data", data))
            {
                return -1;
            }
            s.Read(data, 0, 4);
            uint iDataSize = BitConverter.ToUInt32(data, 0);
            uint iBytesPerSample = sizeof(short) * iNumSamples;

            // 8 plus the RIFF size is the current end of the file: after one chunk of 2205 samples
            // the RIFF size goes from 36 to 4446 and the data size from 0 to 4410.
            s.Seek(8 + iRiffSize, SeekOrigin.Begin);
            s.Write(samples, 0, samples.Length);
            iRiffSize += iBytesPerSample;
            iDataSize += iBytesPerSample;

            s.Seek(4, SeekOrigin.Begin);
            s.Write(BitConverter.GetBytes(iRiffSize), 0, 4);
            s.Seek(4 + posData, SeekOrigin.Begin);
            s.Write(BitConverter.GetBytes(iDataSize), 0, 4);

            return 0;
        }

        /// <summary>
        /// Derives the salt as the MD5 of the password, then uses PBKDF2 with 10000 iterations to
        /// draw a key of the default Rijndael key size and a 32-byte IV for 256-bit blocks; on any
        /// error it prints the message and returns null.
        /// </summary>
        private static string DecryptBytes(byte[] inputBytes, string password)
        {
            try
            {
                byte[] salt = MD5.Create().ComputeHash(Encoding.ASCII.GetBytes(password));
                Rfc2898DeriveBytes keyGenerator = new Rfc2898DeriveBytes(password, salt, 10000);
                RijndaelManaged rijndael = new RijndaelManaged();
                rijndael.BlockSize = 256;
                byte[] key = keyGenerator.GetBytes(rijndael.KeySize / 8);
                byte[] iv = keyGenerator.GetBytes(rijndael.BlockSize / 8);
                rijndael.Key = key;
                rijndael.IV = iv;

                byte[] decryptedBytes = null;
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, rijndael.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(inputBytes, 0, inputBytes.Length);
                    }
                    decryptedBytes = memoryStream.ToArray();
                }
                return Encoding.UTF8.GetString(decryptedBytes);
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.Message);
                return null;
            }
        }

        /// <summary>
        /// Runs once before the class is first used; the decrypted text is stored as UTF-8 bytes
        /// and passed to every engine instance, and a null result makes GetBytes throw, so the type
        /// then fails to initialize.
        /// </summary>
        static IvonaApi()
        {
            string pass = DecryptBytes(_byteCertificateEncrypted, _certificatePassword);
            _byteCertificate = Encoding.UTF8.GetBytes(pass);
        }
    }
}
