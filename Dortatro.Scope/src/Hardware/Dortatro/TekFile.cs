/*
 * Loads a text file of TEK hex records into a list of parsed records, one per line. OpenTekFile
 * passes each line to TekRecord.ConvertTekRecord, which checks length, checksum and address layout
 * and decodes 16-bit data words. Any rejected line aborts the whole load. After parsing, a type 8
 * termination record is recognised by its LoadAddress having been replaced with 126, and the
 * loader requires the last record to carry that value. Every error is logged and rethrown as a
 * plain Exception whose message starts with "TekFile Error".
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace Dortatro.Scope.Hardware.Dortatro
{
    public class TekFile
    {
        /// <summary>
        /// Filled by OpenTekFile in file order. It is cleared at the start of each load, so after a
        /// failed load it still holds the records accepted before the error.
        /// </summary>
        private List<TekRecord> m_tekRecordList; 
        public List<TekRecord> TekRecordList { get { return m_tekRecordList; } }
        public TekFile()
        {
            m_tekRecordList = new List<TekRecord>();
        }

        public void OpenTekFile(String path)
        {
            m_tekRecordList.Clear();

            try
            {
                using (StreamReader sr = new StreamReader(path))
                {
                    String line;

                    // Read and convert all the lines
                    while ((line = sr.ReadLine()) != null)
                    {
                        TekRecord tekRecord = new TekRecord();
                        if (tekRecord.ConvertTekRecord(line))
                        {
                            m_tekRecordList.Add(tekRecord);
                        }
                        else
                        {
                            // ConvertTekRecord returns false rather than throwing for a malformed
                            // line. The count of accepted records equals the zero-based index of
                            // the failing line, because every earlier line was accepted.
                            throw new Exception("TekFile Error: Bad TEK Line: #" + m_tekRecordList.Count.ToString());
                        }
                    }

                    // Make sure we have the termination record at the end
                    if (m_tekRecordList[m_tekRecordList.Count - 1].LoadAddress != 126)
                    {
                        // Reached when the last record's LoadAddress is not 126, the value
                        // ConvertTekRecord substitutes for type 8 records. An empty file leaves
                        // Count at zero, so the index above is -1, and the resulting exception
                        // lands in the catch below.
                        throw new Exception("TekFile Error: Missing 'type 8' record");
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception, including those thrown above, is logged and replaced by a new
                // Exception carrying the prefixed message. The original exception is not attached
                // as the inner exception.
                global::Dortatro.Scope.Common.Library.Logging.Error("Error Message: ", ex);
                if ((null != ex) && (null != ex.Message))
                    throw new Exception("TekFile Error: " + ex.Message);
                else
                    throw new Exception("TekFile Error: Unknown error, Exception is null");
            }
        }

        public class TekRecord
        {
            private ushort loadAddress;
            private ushort[] dataWord;
            public ushort LoadAddress { get { return loadAddress; } }
            public ushort[] DataWord { get { return dataWord; } }

            /// <summary>
            /// Returns false on any layout or checksum mismatch, possibly with fields already
            /// changed. Layout: 0 is '%', 1–2 the length of everything after '%', 3 the type, 4–5
            /// the checksum, 6–10 must read 8 then four zeros, 11–14 the 16-bit address, and data
            /// starts at 15.
            /// </summary>
            public bool ConvertTekRecord(String TheLine)
            {
                int expectedBytes;
                int length;
                int request;
                int cs;
                int adr;
                int wc;
                int sum;
                int i;

                /* check the length */
                length = TheLine.Length;
                if (length < 15)
                {
                    return false;
                }

                /* check we have start of line */
                if (TheLine[0] != '%')
                {
                    return false;
                }

                // The length is read as two nibbles. For example, '1E' gives 30, so the whole line
                // must be 31 characters long.
                expectedBytes = byt(TheLine[1], TheLine[2]);
                if (TheLine.Length != expectedBytes + 1)
                {
                    return false;
                }

                request = nib(TheLine[3]);
                cs = byt(TheLine[4], TheLine[5]);
                // The checksum is the low byte of the sum of the nibble values of characters 1–3
                // and 6 to the end, skipping the checksum digits at 4–5.
                sum = 0;
                for (i = 1; i <= 3; i++)
                {
                    sum += nib(TheLine[i]);
                }

                for (i = 6; i <= expectedBytes; i++)
                {
                    sum = sum + nib(TheLine[i]);
                }

                if (cs != (sum & 0xff))
                {
                    return false;
                }

                // Positions 6–10 must be '8' followed by four zeros, which leaves only characters
                // 11–14 to carry the address.
                if (nib(TheLine[6]) != 8)
                {
                    return false;
                }

                if (nib(TheLine[7]) != 0)
                {
                    return false;
                }

                if (nib(TheLine[8]) != 0)
                {
                    return false;
                }

                if (nib(TheLine[9]) != 0)
                {
                    return false;
                }

                if (nib(TheLine[10]) != 0)
                {
                    return false;
                }

                adr = wrd(TheLine[11], TheLine[12], TheLine[13], TheLine[14]);
                loadAddress = (ushort)adr;
                // Number of characters after position 14. For example, length 30 gives 16
                // characters, which are four data words at 15–18, 19–22, 23–26 and 27–30.
                wc = expectedBytes - 14;

                if (request == 8)
                {
                    if (wc != 0)
                    {
                        /* more bytes than expected */
                        return false;
                    }

                    // A type 8 record carries no data. Its address goes into the second data word,
                    // and LoadAddress becomes the marker 126 that OpenTekFile checks.
                    dataWord = new ushort[2] {0,(ushort)adr};
                    loadAddress = 126;

                    return true;
                }
                else if (request == 6)
                {
                    // Data must come in whole 4-digit words; the shift then turns wc from a
                    // character count into a word count.
                    if ((wc % 4) != 0)
                    {
                        return false;
                    }

                    wc = wc >> 2;
                    dataWord = new ushort[wc];
                    int ii = 15;
                    for (i = 0; i < wc; i++)
                    {

                        dataWord[i] = (ushort)wrd(TheLine[ii], TheLine[ii + 1], TheLine[ii + 2], TheLine[ii + 3]);
                        ii += 4;
                    }

                    return true;
                }

                /* unrecognised request */
                return false;
            }

            /// <summary>
            /// Builds a 16-bit value from four characters, most significant first.
            /// </summary>
            private int wrd(int nib3, int nib2, int nib1, int nib0)
            {
                return ((nib(nib3) << 12) +
                        (nib(nib2) << 8) +
                        (nib(nib1) << 4) +
                        (nib(nib0)));
            }

            private int byt(int nib1, int nib0)
            {
                return ((nib(nib1) << 4) + nib(nib0));
            }

            /// <summary>
            /// Maps a character code to a value: '0'–'9' give 0–9, 'A'–'Z' 10–35, '$' and '%'
            /// 36–37, '.' 38, '_' 39, 'a'–'z' 40–65, and anything else 0. The checksum sums
            /// whatever this returns.
            /// </summary>
            private int nib(int nib0)
            {
                if ((nib0 >= 48) && (nib0 <= 57))
                {
                    return (nib0 - 48);
                }
                else if ((nib0 >= 65) && (nib0 <= 90))
                {
                    return (nib0 - 65 + 10);
                }
                else if ((nib0 >= 36) && (nib0 <= 37))
                {
                    return (nib0 - 36 + 36);
                }
                else if (nib0 == 46)
                {
                    return 38;
                }
                else if (nib0 == 95)
                {
                    return 39;
                }
                else if ((nib0 >= 97) && (nib0 <= 122))
                {
                    return (nib0 - 97 + 40);
                }
                return 0;
            }
        }
    }
}
