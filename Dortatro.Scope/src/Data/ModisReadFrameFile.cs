/*
 * Reads one recorded frame of four traces from a binary stream, turns the raw 16-bit samples into
 * calibrated float waveforms and stores them in the configuration settings. ReadFrameFromVersion
 * parses per-trace headers whose layout depends on the file version, then collects the samples for
 * each trace. When the recorded sweep width differs from the current one, it resamples them
 * through ConvertDataPoints. Each trace then goes to CreateWaveForm, CreateFreqWaveForm or
 * CreateCalcWaveForm, and GetPointType makes that choice for graphing-meter scopes. The header
 * array is shared state: the Create methods calibrate with the header just read for the same
 * trace. ModisReadFile and ConfigSettings must be assigned before any read.
 */
using System;
using System.Windows.Forms;
using System.IO;

using Dortatro.Scope.Common.Library;


namespace Dortatro.Scope.Data
{
    class ModisReadFrameFile
    {
        /// <summary>
        /// Number of traces in every frame; one sample row holds one 16-bit value per trace, so a
        /// row is 8 bytes.
        /// </summary>
        private const int   TRACE_COUNT                         = 4;
        private const int   MOVIE_WAVEFORM_HEADER_SIZE          = 4;

        /// <summary>
        /// Sentinel raw sample meaning no data. Buffers are prefilled with it and the Create
        /// methods turn it into NaN, so a genuine raw 0xFFFF also shows as a gap.
        /// </summary>
        private const ushort	POINT_DO_NOT_DISPLAY = 0xFFFF;

        /// <summary>
        /// Scale of the 16.16 fixed-point fraction that ConvertDataPoints uses to step through
        /// source rows.
        /// </summary>
        private const uint DATA_CONVERT_FRACTION_FACTOR         = 0x00010000;

        /// <summary>
        /// Sweep widths this reader assumes for version 1.0 and 1.1 frames; 560 is also the number
        /// of rows read per resampling pass.
        /// </summary>
        private const UInt16 LSPI_FILE_VERSION_1_0_SWEEP_WIDTH  = 600;
        private const UInt16 LSPI_FILE_VERSION_1_1_SWEEP_WIDTH  = 560;

        /// <summary>
        /// Calibration and statistics for one trace as read from the frame header; calibrated value
        /// = (raw - calibrationOffset) * calibrationMultiplier / calibrationDivisor.
        /// </summary>
        public struct MovieWaveformHeader
        {
            public Int32	calibrationMultiplier;
            public Int32	calibrationDivisor;
            public Int32	calibrationOffset;
            public Int32	numberOfPoints;
            /// <summary>
            /// Bytes per stored sample; only version 1.3 headers carry it.
            /// </summary>
            public Int32	pointSize;
            /// <summary>
            /// Read only from headers of version 1.1 onward; a version 1.0 read leaves these three
            /// at their values from any earlier call.
            /// </summary>
            public Double	averageValue;
            public Double	minValue;
            public Double	maxValue;
        }

		/// <summary>
		/// The members' integer values are what GetPointType returns and what ReadFrameFromVersion
		/// switches on, so their order matters; WAVEFORM is 0, the default type.
		/// </summary>
		enum PointType
		{
			POINT_TYPE_WAVEFORM,
			POINT_TYPE_CALCULATED,
			POINT_TYPE_FREQUENCY
		}

        private ModisReadFile						m_modisReadFile;
        /// <summary>
        /// One header per trace, allocated once and overwritten by each ReadFrameFromVersion call.
        /// </summary>
        private MovieWaveformHeader[]				m_movieWaveformHeader;
        private Dortatro.Scope.Common.Library.ConfigurationSettings	m_configSettings;

        public ModisReadFrameFile( )
        {
            m_movieWaveformHeader                           = new MovieWaveformHeader[TRACE_COUNT];
        }

        public ModisReadFile ModisReadFile
        {
            get { return m_modisReadFile; }
            set { m_modisReadFile = value; }
        }

        public Dortatro.Scope.Common.Library.ConfigurationSettings ConfigSettings
        {
            get { return m_configSettings; }
            set { m_configSettings = value; }
        }

        /// <summary>
        /// Reads one frame from the reader's current position. Versions 1.0, 1.1 and 1.2 use fixed
        /// 8-byte sample rows, and any other version value is parsed as the 1.3 layout. fileExt
        /// picks the output layout in the Create methods, and the result replaces
        /// ConfigSettings.WaveformData and FrameSize.
        /// </summary>
        public void ReadFrameFromVersion( BinaryReader binaryReader, int fileVersion, string fileExt )
		{
			int i, j;
			int k;
			int pointCount = 0;
			// Raw samples per trace; a trace stays null, and is left out of the result, when its
			// header gives no points.
			UInt16[][] pointsFrom = new UInt16[TRACE_COUNT][];
			WaveformBufferList waveformBufferList = new WaveformBufferList( );

			if( (fileVersion == m_modisReadFile.FileVersion_1_0) || (fileVersion == m_modisReadFile.FileVersion_1_1) || (fileVersion == m_modisReadFile.FileVersion_1_2) )
			{
				UInt16 widthFrom = 0;

                // Version 1.0 header: 16 bytes per trace, calibration only.
                if( (fileVersion == m_modisReadFile.FileVersion_1_0) )
				{
					for( k = 0; k < TRACE_COUNT; k++ )
					{
						m_movieWaveformHeader[k].calibrationMultiplier = binaryReader.ReadInt32( );
						m_movieWaveformHeader[k].calibrationDivisor = binaryReader.ReadInt32( );
						m_movieWaveformHeader[k].calibrationOffset = binaryReader.ReadInt32( );
						m_movieWaveformHeader[k].numberOfPoints = binaryReader.ReadInt32( );
					}
				}
				else
				{
					// Versions 1.1 and 1.2 store the three statistics for all four traces first
					// (96 bytes), then the four calibration blocks (64 bytes).
					for( k = 0; k < TRACE_COUNT; k++ )
					{
						m_movieWaveformHeader[k].averageValue = binaryReader.ReadDouble( );
						m_movieWaveformHeader[k].minValue = binaryReader.ReadDouble( );
						m_movieWaveformHeader[k].maxValue = binaryReader.ReadDouble( );
                    }

					for( k = 0; k < TRACE_COUNT; k++ )
					{
						m_movieWaveformHeader[k].calibrationMultiplier = binaryReader.ReadInt32( );
						m_movieWaveformHeader[k].calibrationDivisor = binaryReader.ReadInt32( );
						m_movieWaveformHeader[k].calibrationOffset = binaryReader.ReadInt32( );
						m_movieWaveformHeader[k].numberOfPoints = binaryReader.ReadInt32( );
                    }
                }


				// Whole sample rows left in the stream, 8 bytes each; e.g. 4,800 bytes left gives
				// 600 rows, so a header claiming 700 points is cut to 600.
				long remainingPoints = (binaryReader.BaseStream.Length - binaryReader.BaseStream.Position) / (2 * TRACE_COUNT);

				for( k = 0; k < TRACE_COUNT; k++ )
				{
					if( m_movieWaveformHeader[k].numberOfPoints > remainingPoints )
					{
						m_movieWaveformHeader[k].numberOfPoints = (int)remainingPoints;
					}

					// pointCount ends up as the count of the last trace that has points, and the
					// equal-width loop reads that many rows.
					if( m_movieWaveformHeader[k].numberOfPoints > 0 )
					{
						pointCount = m_movieWaveformHeader[k].numberOfPoints;
						pointsFrom[k] = new UInt16[pointCount];

						for( i = 0; i < pointsFrom[k].Length; i++ )
						{
							pointsFrom[k][i] = POINT_DO_NOT_DISPLAY;
						}
					}
				}

                // 1.0 and 1.1 use fixed widths; 1.2 takes the width from ModisReadFile.SweepWidth,
                // cast to 16 bits.
                if( fileVersion == m_modisReadFile.FileVersion_1_0 )
				{
					widthFrom = LSPI_FILE_VERSION_1_0_SWEEP_WIDTH;
				}
                else if (fileVersion == m_modisReadFile.FileVersion_1_1)
				{
					widthFrom = LSPI_FILE_VERSION_1_1_SWEEP_WIDTH;
				}
				else
				{
                    widthFrom = (ushort)this.ModisReadFile.SweepWidth;
				}

                UInt16 widthTo = m_modisReadFile.GetSweepWidth( ConfigSettings.ScopeSettings.Sweep );

				// Widths match, so samples are read straight, row by row, in trace order 0 to 3.
				if( (widthFrom == widthTo) )
				{
					for( i = 0; i < pointCount; i++ )
					{
						if( pointsFrom[0] != null && i < pointsFrom[0].Length )
						{
							pointsFrom[0][i] = (UInt16)binaryReader.ReadInt16( );
						}
						else
						{
							// A trace with no buffer or fewer points still occupies 2 bytes in
							// each row, so the position is advanced to stay aligned with the next
							// trace.
							binaryReader.BaseStream.Position += 2;
						}      

						if( pointsFrom[1] != null && i < pointsFrom[1].Length )
						{
							pointsFrom[1][i] = (UInt16)binaryReader.ReadInt16( );
						}
						else
						{
							binaryReader.BaseStream.Position += 2;
						}

						if( pointsFrom[2] != null && i < pointsFrom[2].Length )
						{
                            pointsFrom[2][i] = (UInt16)binaryReader.ReadInt16( );
						}
						else
						{
							binaryReader.BaseStream.Position += 2;
						}

						if( pointsFrom[3] != null && i < pointsFrom[3].Length )
						{
                            pointsFrom[3][i] = (UInt16)binaryReader.ReadInt16( );
						}
						else
						{
							binaryReader.BaseStream.Position += 2;
						}
					}
				}
				else
				{
					// Widths differ: the stream is read in passes of up to 560 rows, each pass is
					// resampled, and its rows are written into pointsFrom at an offset that grows
					// by 560 per pass.
					bool		fileNotCompleted		= true;
					int			passCount				= 0;
					int			dataFrameDataIndex		= 0;
					int			dataFramePointCount		= pointCount * TRACE_COUNT;

					// These work buffers hold the largest of 560 and both widths so the resampling
					// fits; a pass still reads at most 560 rows.
					int			workWidth				= Math.Max( (int)LSPI_FILE_VERSION_1_1_SWEEP_WIDTH, Math.Max( (int)widthFrom, (int)widthTo ) );
					UInt16[][]	dataCycleData			= new UInt16[workWidth][];
					UInt16[][]	dataConvertData			= new UInt16[workWidth][];
					UInt16[][]	pointDataConvert		= new UInt16[dataFramePointCount][];

					for( i = 0; i < workWidth; i++ )
					{
						dataCycleData[i]					= new UInt16[TRACE_COUNT];
						dataConvertData[i]					= new UInt16[TRACE_COUNT];
                    }

					for( i = 0; i < dataFramePointCount; i++ )
					{
						pointDataConvert[i]					= new UInt16[TRACE_COUNT];
					}

					for( i = 0; i < dataFramePointCount; i++ )
					{
                        for( j = 0; j < TRACE_COUNT; j++ )
						{
							pointDataConvert[i][j]			= POINT_DO_NOT_DISPLAY;
						}
                    }

					// A pass that meets the end of the stream stops the loop, and the rows it
					// didn't reach stay 0xFFFF. If data ends exactly on a pass boundary, one more
					// pass reads nothing and only writes 0xFFFF again.
					while( fileNotCompleted )
					{
						passCount++;

						// Initialize the data
						for( i = 0; i < workWidth; i++ )
						{
							for( j = 0; j < TRACE_COUNT; j++ )
							{
								dataCycleData[i][j] = POINT_DO_NOT_DISPLAY;
								dataConvertData[i][j] = POINT_DO_NOT_DISPLAY;
							}
						}

						for( i = 0; i < LSPI_FILE_VERSION_1_1_SWEEP_WIDTH; i++ )
						{
							// Checked once per row, before its 8 bytes are read.
							if( binaryReader.BaseStream.Position < binaryReader.BaseStream.Length )
							{  
								for( j = 0; j < TRACE_COUNT; j++ )
								{
									dataCycleData[i][j]			= (UInt16)binaryReader.ReadInt16( );
								}
							}
							else
							{
								fileNotCompleted				= false;
								break;
							}
						}

						// convert 600 points to 560
						ConvertDataPoints( dataCycleData, widthFrom, ref dataConvertData, widthTo );

						// Convert 560 points to 600
						ConvertDataPoints( dataConvertData, widthTo, ref dataCycleData, widthFrom );

						// The round trip from widthFrom to widthTo and back leaves widthFrom rows
						// in dataCycleData again, but holding only the rows kept by the widthTo
						// sample, so some rows are dropped and others repeated. The original rows
						// are overwritten, and only the first 560 rows are copied out.
						for( i = 0; i < LSPI_FILE_VERSION_1_1_SWEEP_WIDTH; i++ )
						{
							for( j = 0; j < TRACE_COUNT; j++ )
							{
								// pointCount is reused as the destination index i +
								// dataFrameDataIndex, e.g. row 10 of the third pass goes to 1130;
								// rows beyond a trace's buffer are dropped.
								pointCount						= i;
								pointCount						= pointCount + dataFrameDataIndex;

								if( pointsFrom[j] != null && pointCount < pointsFrom[j].Length )
								{
									pointsFrom[j][pointCount]	= dataCycleData[i][j];
								}
							}
						}

						// The copy loop always leaves i at 560, so the offset becomes 560 ×
						// passCount.
						if( i == LSPI_FILE_VERSION_1_1_SWEEP_WIDTH )
						{
							dataFrameDataIndex				= LSPI_FILE_VERSION_1_1_SWEEP_WIDTH * passCount;
						}
                }
            }
			}
			else
			{
				// Version 1.3
				byte[][] pointsData = new byte[TRACE_COUNT][];

				// Version 1.3 header per trace: 16 bytes of calibration, a 2-byte point size, 24
				// bytes of statistics and 6 skipped bytes (48 in all), followed directly by that
				// trace's sample bytes.
				for( k = 0; k < TRACE_COUNT; k++ )
				{
					m_movieWaveformHeader[k].calibrationMultiplier = binaryReader.ReadInt32( );
					m_movieWaveformHeader[k].calibrationDivisor = binaryReader.ReadInt32( );
					m_movieWaveformHeader[k].calibrationOffset = binaryReader.ReadInt32( );
					m_movieWaveformHeader[k].numberOfPoints = binaryReader.ReadInt32( );
					m_movieWaveformHeader[k].pointSize = binaryReader.ReadInt16( );

					m_movieWaveformHeader[k].averageValue = binaryReader.ReadDouble( );
					m_movieWaveformHeader[k].minValue = binaryReader.ReadDouble( );
					m_movieWaveformHeader[k].maxValue = binaryReader.ReadDouble( );

					binaryReader.BaseStream.Position += 6;

					// A count that differs from ModisReadFile.BufferPointCount drops the trace:
					// its buffer stays null and its sample bytes are not read.
					if( m_movieWaveformHeader[k].numberOfPoints != m_modisReadFile.BufferPointCount )
					{
						m_movieWaveformHeader[k].numberOfPoints = 0;
					}


					if( m_movieWaveformHeader[k].numberOfPoints > 0 && m_movieWaveformHeader[k].pointSize > 0 )
					{
						// Bytes to read, e.g. 1,000 points of 2 bytes each is 2,000 bytes.
						pointCount = m_movieWaveformHeader[k].numberOfPoints * m_movieWaveformHeader[k].pointSize;
						pointsData[k] = new byte[pointCount];
						// ReadBytes returns fewer bytes when the stream ends early; the loop below
						// works from the array's actual length.
						pointsData[k] = binaryReader.ReadBytes( pointCount );

						pointsFrom[k] = new UInt16[m_modisReadFile.BufferPointCount];

						for( i = 0; i < pointsFrom[k].Length; i++ )
						{
							pointsFrom[k][i] = POINT_DO_NOT_DISPLAY;
						}

						// Each 2-byte pair becomes one sample through BitConverter, in the
						// machine's byte order. Pairs past BufferPointCount are ignored, and
						// positions with no pair stay 0xFFFF.
						for( i = 0; i < pointsData[k].Length; i += 2 )
						{
							j = i / 2;
							if( j < pointsFrom[k].Length )
							{
								pointsFrom[k][j] = BitConverter.ToUInt16( pointsData[k], i );
							}
						}
					}
				}
			}

			for( k = 0; k < TRACE_COUNT; k++ )
			{
				if( pointsFrom[k] != null )
				{
					// Scopes other than graphing meters always get plain waveforms; only graphing
					// meters look at the trace's probe type.
					int pointType = 0;

					if( ConfigSettings.ScopeSettings.ScopeType == Dortatro.Scope.Common.Library.ScopeType.ScopeType_GraphingMeter )
					{
						pointType = GetPointType( ConfigSettings.ScopeSettings.Traces[k].Probe );
					}

					switch( pointType )
					{
						case (int)PointType.POINT_TYPE_WAVEFORM:
						{
							CreateWaveForm( k, pointsFrom[k], ref waveformBufferList, fileExt );
						}
						break;

						case (int)PointType.POINT_TYPE_FREQUENCY:
						{
							CreateFreqWaveForm( k, pointsFrom[k], ref waveformBufferList, fileExt );
						}
						break;

						case (int)PointType.POINT_TYPE_CALCULATED:
						{
							CreateCalcWaveForm( k, pointsFrom[k], ref waveformBufferList, fileExt );
						}
						break;

						default:
						{
							CreateWaveForm( k, pointsFrom[k], ref waveformBufferList, fileExt );
						}
						break;
					}
				}
			}

			// Replaces the waveform data and frame size the settings held; FrameSize comes from
			// ModisReadFile.SweepWidth whatever the file version.
			ConfigSettings.WaveformData = waveformBufferList;
			ConfigSettings.FrameSize = new BufferPosition( m_modisReadFile.SweepWidth);
		}

		/// <summary>
		/// Nearest-row resampling from dataPointCountFrom rows to dataPointCountTo rows. The step
		/// from/to is split into an integer quotient and a 16-bit fraction, and each destination
		/// row copies the current source row. When the fraction accumulates past 1.0, the source
		/// index takes one extra step. dataPointFrom must hold enough rows for the index reached,
		/// and dataPointTo at least dataPointCountTo rows.
		/// </summary>
		public void ConvertDataPoints( UInt16[][] dataPointFrom, UInt16 dataPointCountFrom, ref UInt16[][] dataPointTo, UInt16 dataPointCountTo )
		{
			// For 600 to 560: quotient 1 and fraction 40 × 65536 / 560 = 4681. The first carry
			// comes after 15 steps, so destination row 15 copies source row 16 and source row 15
			// is skipped.
			UInt16	dataConvertQuotient		= (UInt16)(dataPointCountFrom / dataPointCountTo);
			// The remainder is below dataPointCountTo, so the result fits 16 bits. For 560 to 600:
			// quotient 0 and fraction 61166, so destination rows 0 and 1 both copy source row 0,
			// and about one source row in 15 is repeated.
			UInt16	dataConvertMultiplier	= (UInt16)((((dataPointCountFrom % dataPointCountTo) * DATA_CONVERT_FRACTION_FACTOR) / dataPointCountTo));
			Int64	dataConvertSummer		= 0;
			UInt16	dataConvertIndex		= 0;

			// You cannot make this go backwards because the conversion factor does not work correctly
			for( UInt16 dataIndexTo = 0; dataIndexTo < dataPointCountTo; dataIndexTo++ )
			{
				for( int traceIndex = 0; traceIndex < TRACE_COUNT; traceIndex++ )
				{
					dataPointTo[dataIndexTo][traceIndex]	= dataPointFrom[dataConvertIndex][traceIndex];
				}

				dataConvertSummer						+= dataConvertMultiplier;

				if( dataConvertSummer >= DATA_CONVERT_FRACTION_FACTOR )
				{
					dataConvertSummer					-= DATA_CONVERT_FRACTION_FACTOR;
					dataConvertIndex					+= 1;
				}

				dataConvertIndex						+= dataConvertQuotient;
			}
		}

		/// <summary>
		/// Builds a calibrated buffer for trace idx, with a 1-based TraceId, and appends it to
		/// bufferList.
		/// </summary>
		public void CreateWaveForm( int idx, UInt16 [] bufferPoints, ref WaveformBufferList bufferList, string fileExt)
		{
			WaveformBuffer buffer = new WaveformBuffer( );
			TraceId id = new TraceId( idx + 1 );

			buffer.TraceId = id;


			// For .lss, .iss and .mms (in any case), the output is a window of SweepWidth samples
			// starting at BufferPointIndex. For example, index 200 and width 560 take samples 200
			// to 759, and positions past the end of bufferPoints become NaN.
			if( fileExt.ToLower() == ".lss" || fileExt.ToLower() == ".iss" || fileExt.ToLower() == ".mms" )
			{
				buffer.Points = new float[m_modisReadFile.SweepWidth];
				int startIdx = (int)m_modisReadFile.BufferPointIndex;

				for (int i = startIdx; i < (startIdx+buffer.Points.Length); i++)
				{
					if ((bufferPoints.Length <= i) || (bufferPoints[i] == POINT_DO_NOT_DISPLAY))
					{
						buffer.Points[(i-startIdx)] = float.NaN;
					}
					else
					{
						// The subtraction and multiplication are integer and the division is
						// float. For example, raw 1200, offset 1000, multiplier 5 and divisor 2
						// give 1000 / 2 = 500.0, and raw 1201 gives 502.5. A zero divisor yields
						// infinity or NaN, not an exception.
						float tempValue = (float)((bufferPoints[i] - m_movieWaveformHeader[idx].calibrationOffset) * m_movieWaveformHeader[idx].calibrationMultiplier) / (float)m_movieWaveformHeader[idx].calibrationDivisor;
						buffer.Points[(i-startIdx)] = tempValue;
					}
				}
			}
			else
			{
				// Regular Ped and pdf files
				buffer.Points = new float[bufferPoints.Length];

				// Other extensions keep every sample, one output point per raw sample.
				for (int i = 0; i < buffer.Points.Length; i++)
				{
					if (bufferPoints[i] == POINT_DO_NOT_DISPLAY)
					{
						buffer.Points[i] = float.NaN;
						continue;
					}

					float tempValue = (float)((bufferPoints[i] - m_movieWaveformHeader[idx].calibrationOffset) * m_movieWaveformHeader[idx].calibrationMultiplier) / (float)m_movieWaveformHeader[idx].calibrationDivisor;

					buffer.Points[i] = tempValue;
				}
			}

			bufferList.Add( buffer );
		}

		/// <summary>
		/// Same layout and calibration as CreateWaveForm, but each point is the reciprocal of the
		/// calibrated value.
		/// </summary>
		public void CreateFreqWaveForm( int idx, UInt16 [] bufferPoints, ref WaveformBufferList bufferList, string fileExt)
		{
			WaveformBuffer buffer = new WaveformBuffer( );
			TraceId id = new TraceId( idx + 1 );

			buffer.TraceId = id;

			if( fileExt.ToLower() == ".lss" || fileExt.ToLower() == ".iss" || fileExt.ToLower() == ".mms" )
			{
				buffer.Points = new float[m_modisReadFile.SweepWidth];
				int startIdx = (int)m_modisReadFile.BufferPointIndex;

				for (int i = startIdx; i < (startIdx+buffer.Points.Length); i++)
				{
					if ((bufferPoints.Length <= i) || (bufferPoints[i] == POINT_DO_NOT_DISPLAY))
					{
						buffer.Points[(i-startIdx)] = float.NaN;
					}
					else
					{
						float value = (float)((bufferPoints[i] - m_movieWaveformHeader[idx].calibrationOffset) * m_movieWaveformHeader[idx].calibrationMultiplier) / (float)m_movieWaveformHeader[idx].calibrationDivisor;
						// e.g. a calibrated 0.004 gives 250; a calibrated 0 gives positive
						// infinity.
						buffer.Points[(i-startIdx)] = (1 / value);
					}
				}
			}
			else
			{
				// Regular Ped and pdf files
				buffer.Points = new float[bufferPoints.Length];

				for (int i = 0; i < buffer.Points.Length; i++)
				{
					if (bufferPoints[i] == POINT_DO_NOT_DISPLAY)
					{
						buffer.Points[i] = float.NaN;
						continue;
					}

					float value = (float)((bufferPoints[i] - m_movieWaveformHeader[idx].calibrationOffset) * m_movieWaveformHeader[idx].calibrationMultiplier) / (float)m_movieWaveformHeader[idx].calibrationDivisor;

					buffer.Points[i] = (1 / value);
				}
			}

			bufferList.Add( buffer );
		}

		/// <summary>
		/// Produces exactly what CreateWaveForm does, used for the calculated probe types.
		/// </summary>
		public void CreateCalcWaveForm( int idx, UInt16 [] bufferPoints, ref WaveformBufferList bufferList, string fileExt)
		{
			WaveformBuffer buffer = new WaveformBuffer( );
			TraceId id = new TraceId( idx + 1 );

			buffer.TraceId = id;

			if( fileExt.ToLower() == ".lss" || fileExt.ToLower() == ".iss" || fileExt.ToLower() == ".mms" )
			{
				buffer.Points = new float[m_modisReadFile.SweepWidth];
				int startIdx = (int)m_modisReadFile.BufferPointIndex;

				for (int i = startIdx; i < (startIdx+buffer.Points.Length); i++)
				{
					if ((bufferPoints.Length <= i) || (bufferPoints[i] == POINT_DO_NOT_DISPLAY))
					{
						buffer.Points[(i-startIdx)] = float.NaN;
					}
					else
					{
						float value = (float)((bufferPoints[i] - m_movieWaveformHeader[idx].calibrationOffset) * m_movieWaveformHeader[idx].calibrationMultiplier) / (float)m_movieWaveformHeader[idx].calibrationDivisor;
						buffer.Points[(i-startIdx)] = value;
					}
				}
			}
			else
			{
				// Regular Ped and pdf files
				buffer.Points = new float[bufferPoints.Length];

				for (int i = 0; i < buffer.Points.Length; i++)
				{
					if (bufferPoints[i] == POINT_DO_NOT_DISPLAY)
					{
						buffer.Points[i] = float.NaN;
						continue;
					}

					float value = (float)((bufferPoints[i] - m_movieWaveformHeader[idx].calibrationOffset) * m_movieWaveformHeader[idx].calibrationMultiplier) / (float)m_movieWaveformHeader[idx].calibrationDivisor;

					buffer.Points[i] = value;
				}
			}

			bufferList.Add( buffer );
		}

        /// <summary>
        /// Maps a probe type to a PointType value: the five listed leads are calculated, the
        /// frequency lead is frequency, and every other probe is a plain waveform.
        /// </summary>
        public int GetPointType(TraceProbe probe)
		{
			int returnInt = 0;

			switch( probe.Type )
			{
				case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_MCDWELL_60:
				case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_MCDWELL_90:
				case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_INJECTOR_PULSE_WIDTH:
				case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_PULSE_WIDTH:
				case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_DUTY_CYCLE:
				{
                    returnInt = (int)PointType.POINT_TYPE_CALCULATED;
				}
				break;

				case TraceProbe.TraceProbeType.PROBE_TEST_LEAD_FREQUENCY:
				{
                    returnInt = (int)PointType.POINT_TYPE_FREQUENCY;
				}
				break;

				default:
				{
                    returnInt = (int)PointType.POINT_TYPE_WAVEFORM;
				}
				break;
			}

			return returnInt;
		}
    }
}
