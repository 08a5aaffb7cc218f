/*
 * Saves scope settings, optionally with waveform data taken from an IScopeDataPlayback, in the
 * layout VerusReadFile reads: an uncompressed ASCII header ending in "@@", followed by a gzip
 * stream of ConfigurationSettings XML. Each of the four write methods builds a fresh
 * ConfigurationSettings and serializes it into a MemoryStream. Those bytes are then written
 * through a GZipStream that leaves the file stream open. The multi-frame writers rewind the
 * playback to position 0 and step through the buffer collecting waveforms; on success they restore
 * the saved position and hand the collected buffers back. On any exception, the streams opened so
 * far are closed, and the error is logged and rethrown.
 */
namespace Dortatro.Scope.Data
{
	using System;
	using System.IO;
    using System.IO.Compression;
    using System.Xml.Serialization;
    using Dortatro.Scope.Common.Library;
    using Dortatro.Scope.Presentation.Properties;
	using Dortatro.Scope.Data.Interfaces;
    
	/// <summary>
	/// The playback passed to the constructor is both read from and repositioned by the frame
	/// writers.
	/// </summary>
	internal class VerusWriteFile
	{
		#region Fields
		/// <summary>
		/// Pieces that BuildHeader joins into the header. END_HEADER is the marker VerusReadFile
		/// searches for within the first 1000 bytes.
		/// </summary>
		private const string VEHICLE_OPEN = "<Vehicle";
		private const string VEHICLE_CLOSE = "</Vehicle>";
		private const string DESCRIPTION_OPEN = "<Description>";
		private const string DESCRIPTION_CLOSE = "</Description>";
		private const string END_HEADER = "@@";
		private IScopeDataPlayback m_scopeDataPlayback;
		/// <summary>
		/// Rebuilt on every write. After a multi-frame write, its CurrentBufferPosition holds the
		/// position given back to the playback.
		/// </summary>
		private ConfigurationSettings m_configSettings;
		#endregion

		#region Constructors
		public VerusWriteFile(IScopeDataPlayback scopeDataPlayback)
		{
			m_scopeDataPlayback = scopeDataPlayback;
		}
		#endregion

		#region Methods

		/// <summary>
		/// Writes the header and compressed settings only, with no waveform data,
		/// CurrentBufferPosition or FrameSize.
		/// </summary>
		public void WriteConfigurationData(string filename, string year, string make, string model, string description, ScopeSettings scopeSettings)
		{
			Stream fileIOStream = null;
			MemoryStream memoryStream = null;
			GZipStream zipStream = null; 

			try
			{
                // FileMode.Create truncates an existing file, so a failure later in the method
                // leaves whatever had been written so far.
                fileIOStream = File.Open(filename, FileMode.Create);
                if (null != fileIOStream)
				{
					//Save Header
					this.WriteHeader(ref fileIOStream, BuildHeader(year, make, model, description));

                    memoryStream = new MemoryStream();
                    // leaveOpen is true, so closing the GZipStream flushes the compressed data and
                    // gzip footer without closing the file. It must be closed before fileIOStream,
                    // or the file ends mid-stream.
                    zipStream = new GZipStream(fileIOStream, CompressionMode.Compress, true);
                    XmlSerializer xmlSerializerConfigSettings = new XmlSerializer(typeof(ConfigurationSettings));

                    this.m_configSettings = new ConfigurationSettings();
					this.m_configSettings.ScopeSettings = scopeSettings;

					xmlSerializerConfigSettings.Serialize(memoryStream, m_configSettings);

					//save as zip format, save >50%
					zipStream.Write(memoryStream.ToArray(), 0, (int)memoryStream.Length);
					zipStream.Close();
					memoryStream.Close();
					fileIOStream.Close();
				}
			}
			catch (Exception ex)
			{
				// Each stream is closed only if it was created, in the same order as on success:
				// gzip, then memory, then file.
				if (zipStream != null)
				{
					zipStream.Close();
				}
				if (memoryStream != null)
				{
					memoryStream.Close();
				}
				if (fileIOStream != null)
				{
					fileIOStream.Close();
				}
                Logging.Error("Error Message: ", ex); 
				// Rethrowing after logging keeps the original exception and stack for the caller.
				throw;
			}
		}

		/// <summary>
		/// Writes the waveforms of the frame at the playback's current position and stores
		/// CurrentBufferPosition as 0. Failures throw, so the method never returns false.
		/// </summary>
		public bool WriteSingleFrameData(string filename, string year, string make, string model, string description, ScopeSettings scopeSettings)
		{
			Stream fileIOStream = null;
			MemoryStream memoryStream = null;
			GZipStream zipStream = null; 

			try
			{
                fileIOStream = File.Open(filename, FileMode.Create);
                if (null != fileIOStream)
				{
					this.WriteHeader(ref fileIOStream, BuildHeader(year, make, model, description));

					WaveformBufferList waveformBufferList = new WaveformBufferList();
					WaveformBuffer waveformBuffer = null;

                    memoryStream = new MemoryStream();
                    zipStream = new GZipStream(fileIOStream, CompressionMode.Compress, true);
                    XmlSerializer xmlSerializerConfigSettings = new XmlSerializer(typeof(ConfigurationSettings));

                    this.m_configSettings = new ConfigurationSettings();
					this.m_configSettings.ScopeSettings = scopeSettings;
					this.m_configSettings.CurrentBufferPosition = new BufferPosition(0);
					this.m_configSettings.FrameSize = this.m_scopeDataPlayback.FrameSize;

					// A position at or past the end is pulled back so a full frame can be read.
					// Example: with BufferSize 5000 and FrameSize 1000 at position 5000, it is not
					// an ignition sweep, 5000 is not below 1000, and 5000 - 5000 = 0 is below
					// 1000, so the position becomes 4000. An ignition sweep moves to 4999 instead,
					// and a 600-point buffer with a 1000-point frame moves to 0.
					if (this.m_scopeDataPlayback.BufferPosition.Value >= this.m_scopeDataPlayback.BufferSize.Value)
					{
						if(this.m_configSettings.ScopeSettings.Sweep.IsIgnitionSweep())
						{
							this.m_scopeDataPlayback.BufferPosition = new BufferPosition(this.m_scopeDataPlayback.BufferSize.Value - 1);
						}
						else if (this.m_scopeDataPlayback.BufferSize.Value < this.m_scopeDataPlayback.FrameSize.Value)
						{
							this.m_scopeDataPlayback.BufferPosition = new BufferPosition(0);
						}
						else if (this.m_scopeDataPlayback.BufferSize.Value - this.m_scopeDataPlayback.BufferPosition.Value < this.m_scopeDataPlayback.FrameSize.Value)
						{
							this.m_scopeDataPlayback.BufferPosition = new BufferPosition(this.m_scopeDataPlayback.BufferSize.Value - this.m_scopeDataPlayback.FrameSize.Value);
						}
					}
					else
					{
						this.m_scopeDataPlayback.BufferPosition = this.m_scopeDataPlayback.BufferPosition;
					}
					
					// Reads at the position set above; each waveform is wrapped in its own
					// WaveformBuffer, in list order.
					WaveformList waveformList = this.m_scopeDataPlayback.GetWaveforms(GetWaveformReadType.GetWaveformReadType_Default);

					if (waveformList != null)
					{
						foreach (Waveform waveform in waveformList)
						{
							waveformBuffer = new WaveformBuffer();
							waveformBuffer.Waveform = waveform;
							waveformBufferList.Add(waveformBuffer);
						}
					}
					else
					{
						// A null list aborts the write; the catch below closes the streams, logs
						// and rethrows.
						throw new ApplicationException("There is no waveform data");
					}

					this.m_configSettings.WaveformData = waveformBufferList;

					xmlSerializerConfigSettings.Serialize(memoryStream, m_configSettings);

					//save as zip format
					zipStream.Write(memoryStream.ToArray(), 0, (int)memoryStream.Length);
				}
			}
			catch (Exception ex)
			{
				if (zipStream != null)
				{
					zipStream.Close();
				}
				if (memoryStream != null)
				{
					memoryStream.Close();
				}
				if (fileIOStream != null)
				{
					fileIOStream.Close();
				}
				Logging.Error("Error Message: ", ex);
				throw;
			}

			// On success the streams are closed here, gzip first, so its data is complete before
			// the file closes.
			zipStream.Close();
			memoryStream.Close();
			fileIOStream.Close();

			return true;
		}

		/// <summary>
		/// Writes the waveforms collected while walking the whole playback buffer, records the
		/// starting position in the file, and leaves the playback at that position afterwards.
		/// </summary>
		public bool WriteAllFramesData(string filename, string year, string make, string model, string description, ScopeSettings scopeSettings)
		{
			Stream fileIOStream = null;
			MemoryStream memoryStream = null;
			GZipStream zipStream = null; 

			try
			{
                fileIOStream = File.Open(filename, FileMode.Create);
                if (null != fileIOStream)
				{
					//Save Header
					this.WriteHeader(ref fileIOStream, BuildHeader(year, make, model, description));

					WaveformBufferList waveformBufferList = new WaveformBufferList();
					WaveformBuffer waveformBuffer = null;

                    memoryStream = new MemoryStream();
                    zipStream = new GZipStream(fileIOStream, CompressionMode.Compress, true);
                    XmlSerializer xmlSerializerConfigSettings = new XmlSerializer(typeof(ConfigurationSettings));

                    this.m_configSettings = new ConfigurationSettings();
					this.m_configSettings.ScopeSettings = scopeSettings;
					// Recorded before the rewind below, because this saved value is what restores
					// the playback once the walk ends.
					this.m_configSettings.CurrentBufferPosition = new BufferPosition(this.m_scopeDataPlayback.BufferPosition); // THIS IS IMPORTANT !!!!!!!
					this.m_configSettings.FrameSize = this.m_scopeDataPlayback.FrameSize;

					// This is IMPORTANT !!!!!!!!!
					this.m_scopeDataPlayback.BufferPosition = new BufferPosition(0);

					// Initial step: the zoomed frame size, or 1 for ignition sweeps. It is
					// overwritten from the waveforms on every pass that returns at least one, so
					// it only matters when a pass returns an empty list. It must be above 0, or
					// the position never advances.
					uint numOfPointsReadPerCycle = scopeSettings.ZoomFactor.ZoomFrameSize(this.m_scopeDataPlayback.FrameSize, this.m_scopeDataPlayback.BufferSize).Value; //We have to do this to guarantee while-loop below actual stops and not keep going until "the cows come home"! :o
					if (scopeSettings.Sweep.IsIgnitionSweep())
					{
                        numOfPointsReadPerCycle = 1; // because Ignition Sweeps even add up EVERY point!?
					}

                    //---Read from buffer until buffer position.
                    while (this.m_scopeDataPlayback.BufferPosition.Value < this.m_scopeDataPlayback.BufferSize.Value)
					{
                        // Each pass reads in bulk mode at the current position.
                        WaveformList waveformList = this.m_scopeDataPlayback.GetWaveforms(GetWaveformReadType.GetWaveformReadType_Bulk);
						
						if (waveformList != null)
						{
							// The WaveformBuffer list is created once, sized to the first list
							// returned, and later passes reuse it.
							if (waveformBufferList.Count == 0)
							{
								for (int i = 0; i < waveformList.Count; i++)
								{
									waveformBuffer = new WaveformBuffer();
									waveformBufferList.Add(waveformBuffer);
								}
							}

							// Each pass replaces every buffer's Waveform with the newest one. The
							// step becomes the point count of the last waveform, or 1 for ignition
							// sweeps.
							for (int i = 0; i < waveformBufferList.Count; i++)
							{
								waveformBufferList[i].Waveform = waveformList[i];
								numOfPointsReadPerCycle = (uint)(scopeSettings.Sweep.IsIgnitionSweep() ? 1 : waveformList[i].Points.Length);
							}
							//in order to accelerate the performance, the points read at one time will be equal to the points that are drawn at each frame
							if (this.m_scopeDataPlayback.BufferPosition.Value + numOfPointsReadPerCycle >= this.m_scopeDataPlayback.BufferSize.Value)
							{
								// Stops before a step would reach the end. Example: BufferSize
								// 10000 with a 2500-point step reads at 0, 2500, 5000 and 7500. At
								// 7500, 7500 + 2500 = 10000 is not below 10000, so the loop ends
								// after four reads.
								break;
							}
							this.m_scopeDataPlayback.BufferPosition = new BufferPosition(this.m_scopeDataPlayback.BufferPosition.Value + numOfPointsReadPerCycle);
						}
						else
						{
							throw new ApplicationException(Resources.NoWaveformDataMessage);
						}
					}

					this.m_configSettings.WaveformData = waveformBufferList;

					xmlSerializerConfigSettings.Serialize(memoryStream, m_configSettings);

					//save as zip format
					zipStream.Write(memoryStream.ToArray(), 0, (int)memoryStream.Length);

					// Returns the playback to the position recorded before the rewind; only
					// reached when serialization and the write succeeded.
					this.m_scopeDataPlayback.BufferPosition = new BufferPosition(this.m_configSettings.CurrentBufferPosition); // THIS IS IMPORTANT !!!!!!!
					// The playback receives the same WaveformBufferList that was serialized.
					this.m_scopeDataPlayback.WaveformBufferList = waveformBufferList;
				}
			}
			catch (Exception ex)
			{
				if (zipStream != null)
				{
					zipStream.Close();
				}
				if (memoryStream != null)
				{
					memoryStream.Close();
				}
				if (fileIOStream != null)
				{
					fileIOStream.Close();
				}

				Logging.Error("Error Message: ", ex);
				throw;
			}

			zipStream.Close();
			memoryStream.Close();
			fileIOStream.Close();

			return true;
		}

        /// <summary>
        /// Same walk as WriteAllFramesData, except the initial step is the unzoomed FrameSize.
        /// CurrentBufferPosition also takes the playback's BufferPosition as is, instead of a new
        /// BufferPosition built from it.
        /// </summary>
        public bool WriteSnapshotData(string filename, string year, string make, string model, string description, ScopeSettings scopeSettings)
        {
            Stream fileIOStream = null;
            MemoryStream memoryStream = null;
            GZipStream zipStream = null;

            try
            {
                fileIOStream = File.Open(filename, FileMode.Create);
                if (null != fileIOStream)
                {
                    //Save Header
                    this.WriteHeader(ref fileIOStream, BuildHeader(year, make, model, description));

                    WaveformBufferList waveformBufferList = new WaveformBufferList();
                    WaveformBuffer waveformBuffer = null;

                    memoryStream = new MemoryStream();
                    zipStream = new GZipStream(fileIOStream, CompressionMode.Compress, true);
                    XmlSerializer xmlSerializerConfigSettings = new XmlSerializer(typeof(ConfigurationSettings));

                    this.m_configSettings = new ConfigurationSettings();
                    this.m_configSettings.ScopeSettings = scopeSettings;
                    this.m_configSettings.CurrentBufferPosition = this.m_scopeDataPlayback.BufferPosition; // THIS IS IMPORTANT !!!!!!!
                    this.m_configSettings.FrameSize = this.m_scopeDataPlayback.FrameSize;

                    // Rewinds only after the current position has been recorded on the line above;
                    // swapping the two would store 0.
                    this.m_scopeDataPlayback.BufferPosition = new BufferPosition(0);

                    // As in WriteAllFramesData, this value is used only while a pass returns no
                    // waveforms, and it must stay above 0.
                    uint numOfPointsReadPerCycle = this.m_scopeDataPlayback.FrameSize.Value; //We have to do this to guarantee while-loop below actual stops and not keep going until "the cows come home"! :o
                    if (scopeSettings.Sweep.IsIgnitionSweep())
                    {
                        numOfPointsReadPerCycle = 1; // because Ignition Sweeps even add up EVERY point!?
                    }

                    //--Read from buffer until buffer position.
                    while (this.m_scopeDataPlayback.BufferPosition.Value < this.m_scopeDataPlayback.BufferSize.Value)
                    {
                        WaveformList waveformList = this.m_scopeDataPlayback.GetWaveforms(GetWaveformReadType.GetWaveformReadType_Bulk);

                        if (waveformList != null)
                        {
                            if (waveformBufferList.Count == 0)
                            {
                                for (int i = 0; i < waveformList.Count; i++)
                                {
                                    waveformBuffer = new WaveformBuffer();
                                    waveformBufferList.Add(waveformBuffer);
                                }
                            }

                            for (int i = 0; i < waveformBufferList.Count; i++)
                            {
                                waveformBufferList[i].Waveform = waveformList[i];
                                numOfPointsReadPerCycle = (uint)(scopeSettings.Sweep.IsIgnitionSweep() ? 1 : waveformList[i].Points.Length);
                            }
                            //in order to accelerate the performance, the points read at one time will be equal to the points that are drawn at each frame
                            if (this.m_scopeDataPlayback.BufferPosition.Value + numOfPointsReadPerCycle >= this.m_scopeDataPlayback.BufferSize.Value)
                            {
                                break;
                            }
                            this.m_scopeDataPlayback.BufferPosition = new BufferPosition(this.m_scopeDataPlayback.BufferPosition.Value + numOfPointsReadPerCycle);
                        }
                        else
                        {
                            throw new ApplicationException("There is no waveform data");
                        }
                    }

                    this.m_configSettings.WaveformData = waveformBufferList;

                    xmlSerializerConfigSettings.Serialize(memoryStream, m_configSettings);

                    //save as zip format
                    zipStream.Write(memoryStream.ToArray(), 0, (int)memoryStream.Length);

                    this.m_scopeDataPlayback.BufferPosition = new BufferPosition(this.m_configSettings.CurrentBufferPosition); // THIS IS IMPORTANT !!!!!!!
                    this.m_scopeDataPlayback.WaveformBufferList = waveformBufferList;
                }
            }
            catch (Exception ex)
            {
                if (zipStream != null)
                {
                    zipStream.Close();
                }
                if (memoryStream != null)
                {
                    memoryStream.Close();
                }
                if (fileIOStream != null)
                {
                    fileIOStream.Close();
                }

                Logging.Error("Error Message: ", ex);
                throw;
            }

            zipStream.Close();
            memoryStream.Close();
            fileIOStream.Close();

            return true;
        }

		/// <summary>
		/// Builds the header bytes. For example, year "Y", make "M", model "N" and description
		/// "Test" give &lt;Vehicle year="Y" make="M"
		/// model="N"&gt;&lt;Description&gt;Test&lt;/Description&gt;&lt;/Vehicle&gt;@@. The whole
		/// header must keep "@@" within the first 1000 bytes for VerusReadFile to find it.
		/// </summary>
		private byte[] BuildHeader(string year, string make, string model, string description)
		{
			byte[] headerInfo = null;
			string buildHeader = String.Empty;

			// Escapes the description so the header stays well-formed XML. Worked example: "A&B"
			// becomes "A&amp;B". Year, make and model are not escaped. If the description contains
			// "@@", the reader ends the header early.
			description = description.Replace("&", "&amp;");
			description = description.Replace("<", "&lt;");
			description = description.Replace(">", "&gt;"); 
			buildHeader = VEHICLE_OPEN + " year=\"" + year + "\" make=\"" + make + "\" model=\"" + model + "\">";
			buildHeader += DESCRIPTION_OPEN + description + DESCRIPTION_CLOSE + VEHICLE_CLOSE + END_HEADER;
				
			System.Text.ASCIIEncoding asciiEncoding = new System.Text.ASCIIEncoding();
			// ASCIIEncoding turns each character outside ASCII into '?', so the byte count equals
			// the character count.
			headerInfo = asciiEncoding.GetBytes(buildHeader);
		
			return headerInfo;
		}

		/// <summary>
		/// Writes at the start of the freshly created file, before any GZipStream writes, so the
		/// header stays uncompressed and can be found by a plain byte scan.
		/// </summary>
		private void WriteHeader(ref Stream fileIOStream, byte[] header)
		{	
			//Write the XML header for CCDCPS compliance
			fileIOStream.Write(header, 0, header.Length);
		}

		#endregion
	}
}
