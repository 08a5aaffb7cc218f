/*
 * Sends commands to the scope's USB controller through the endpoints CyUsbLayer exposes, and
 * parses the replies. Each command method builds a little-endian request and calls
 * TransferDataToHardware. That method writes the request out, reads a reply with a 12-byte header,
 * checks that the header echoes the command byte, and returns the controller's error code with the
 * payload that follows the header. Missing endpoints and failed USB transfers come back as
 * DspPowerOff, which every command method handles without throwing. Command traffic is serialized
 * on m_lockInOut, and the interrupt endpoint has its own lock, so waiting for a DSP interrupt does
 * not hold up commands.
 */
using System;
using CyUSB;

namespace Dortatro.Scope.Hardware.Dortatro
{
    public class EzScopeApi
    {
        /// <summary>
        /// Every reply starts with 6 of these 2-byte words of header, so it is 12 bytes longer than
        /// its payload.
        /// </summary>
        private const int m_numberOfBytesInCypressWord = 2;
        /// <summary>
        /// EepromRead rejects larger counts, so longer EEPROM regions have to be read in pieces.
        /// </summary>
        private const int m_eepromMaximumNumberOfBytesPerTransfer = 256;
        /// <summary>
        /// 500 words is 1000 payload bytes. A full DspMemRead therefore needs an in-endpoint packet
        /// of at least 1012 bytes, and a full DspMemWrite an out-endpoint packet of at least 1006.
        /// </summary>
        private const int m_dspMemMaxNumberOfWordsPerTransfer = 500;

        #region Private Data...

        /// <summary>
        /// The code is the first byte of every request. Commands with arguments send it as a 16-bit
        /// value whose high byte is zero, while PowerOff, PowerOn, GetStatus and the interrupt
        /// toggles send it as a single byte.
        /// </summary>
        private enum EzCommand : byte
        {
            DspPowerOff     = 0x01,
            DspPowerOn      = 0x02,
            DspMemRead      = 0x03,
            DspMemWrite     = 0x04,
            H2lCommand      = 0x05,
            HpiRegRead      = 0x06,
            HpiRegWrite     = 0x07,
            GetStatus       = 0x08,
            EepromRead      = 0x09,
            EepromWrite     = 0x0A,
            EepromUnlock    = 0x0B,
            L2hIntOff       = 0x0C,
            L2hIntOn        = 0x0D
        }
        /// <summary>
        /// The controller returns one of these in byte 3 of the reply header.
        /// TransferDataToHardware also uses DspPowerOff for missing endpoints and failed transfers,
        /// and it throws on any byte not listed here.
        /// </summary>
        private enum EzError : byte
        {
            None           = 0x00,
            MesgBad        = 0x01,
            OperationFail  = 0x02,

            // Additional errors

            DspPowerOff    = 0x03,          // DSP power off
            Timeout        = 0x04,          // Command response timeout
            EepromLocked   = 0x05,          // EEPROM is locked
            EepromKeyBad   = 0x06,          // Invalid EEPROM key value
            DataCountBad   = 0x07           // Invalid EEPROM read/write count
        }

        #endregion
    
        #region Public Enums

        [Flags]
        public enum HpiRead : ushort
        {
            Null         = 0x0000,
            InterruptSet = 0x0808,
        }

        [Flags]
        public enum HpiWrite : ushort
        {
            SetDspInt = 0x0505,
            ClrDspInt = 0x0909,
        }

        #endregion

        #region Public Structures

        /// <summary>
        /// One address-and-data pair, which Command sends as two consecutive little-endian words.
        /// </summary>
        public struct Instruction
        {
            public ushort dspAddress;
            public ushort dspData;
        }

        /// <summary>
        /// Decoded from the 4-byte GetStatus payload; every field is zero or false when the scope
        /// reports power off.
        /// </summary>
        public struct StatusRead
        {
            public ushort firmwareVersionNumber;
            public bool   labScopePower;
            public bool   irqEnabled;
        }

        /// <summary>
        /// Result of one interrupt read. parameters is null when the endpoint is missing or the
        /// read threw, but a zero-filled array when XferData simply returned false, so xfer must be
        /// checked first.
        /// </summary>
        public struct DspInterruptResponse
        {
            public ushort[] parameters;
            public bool     xfer;
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Both lock objects are created here, so the lock statements below always have an object
        /// to lock on.
        /// </summary>
        public EzScopeApi()
        {
            m_lockInOut = new object();
            m_lockDspInterrupt = new object();
        }
        //
        // Datamember means
        //
        public int DspMemMaxNumberOfWordsPerTransfer
        {
            get
            {
                return m_dspMemMaxNumberOfWordsPerTransfer;
            }
        }
        public int EepromMaximumNumberOfBytesPerTransfer
        {
            get
            {
                return m_eepromMaximumNumberOfBytesPerTransfer;
            }
        }

        /// <summary>
        /// Sends the one-byte power-off request and calls CyUsbLayer.PowerOff only when the
        /// controller reports no error. Every exception inside is caught and discarded, including
        /// the one thrown here for an error code, so callers get no sign of failure.
        /// </summary>
        public void PowerOff()
        {
            byte[]   receive;
            EzError  err;
            lock( m_lockInOut )
            {
                try
                {
                    if(!CyUsbLayer.AssignEndPoints()) return;
                    byte[] send = new byte[1] { (byte)EzCommand.DspPowerOff };
                    err = TransferDataToHardware(send, 0, out receive);
                    if (err == EzError.DspPowerOff)
                    {
                        // do nothing that is OK, scope is already powered off
                    }
                    else if (err != EzError.None)
                    {
                        throw new Exception("PowerOff: EzError = " + err.ToString());
                    }
                    else
                    {
                        CyUsbLayer.PowerOff();
                    }
                }
                catch(Exception)
                {
                }
            }
        }
        /// <summary>
        /// The order of steps matters: CyUsbLayer.PowerOn runs first, then the endpoints are
        /// assigned, and only then is the DSP power-on request sent. As in PowerOff, every
        /// exception is swallowed, so a failed power-on leaves no trace for the caller.
        /// </summary>
        public void PowerOn()
        {
            byte[]   receive;
            EzError  err;
            lock( m_lockInOut )
            {
                try
                {
                    CyUsbLayer.PowerOn();
                    if(!CyUsbLayer.AssignEndPoints()) throw new Exception("PowerOn: Failed USB XferData");
                    byte[] send = new byte[1] { (byte)EzCommand.DspPowerOn };
                    err = TransferDataToHardware(send, 0, out receive);
                    if (err == EzError.DspPowerOff)
                    {
                        // do nothing that is OK, scope is already powered off
                    }
                    else if (err != EzError.None)
                    {
                        throw new Exception("PowerOn: EzError = " + err.ToString());
                    }
                }
                catch(Exception)
                {
                }
            }
        }
        public ushort[] DspMemRead(ushort dspStartAddress, int numberOfDspWords)
        {
            lock( m_lockInOut )
            {
                ushort[] receivePackedWordData = null;
                if( numberOfDspWords > m_dspMemMaxNumberOfWordsPerTransfer ||
                    numberOfDspWords < 0 )
                {
                    throw new Exception("DspMemRead: Too many data bytes requested from Endpoint");
                }
                // The request is three little-endian words: command, start address and word count.
                // Reading 4 words from 0x0100 sends 03 00 00 01 04 00.
                byte[]   sendBytes = new byte[6];
                byte[]   tempBytes = UshortToLittleEndian((ushort)EzCommand.DspMemRead);
                tempBytes.CopyTo(sendBytes, 0);
                tempBytes = UshortToLittleEndian(dspStartAddress);
                tempBytes.CopyTo(sendBytes, 2);
                tempBytes = UshortToLittleEndian((ushort)numberOfDspWords);
                tempBytes.CopyTo(sendBytes, 4);
                // Each DSP word arrives as 2 bytes, so the expected payload is twice the word
                // count.
                int numberOfReceiveBytes = (numberOfDspWords * m_numberOfBytesInCypressWord);
                byte[] receiveBytes;
                EzError err = TransferDataToHardware(sendBytes, numberOfReceiveBytes, out receiveBytes);
                // When the scope is off the method returns null rather than an array, so callers
                // must check for it.
                if (err == EzError.DspPowerOff)
                {
                    // do nothing that is OK, scope is already powered off
                }
                else if (err != EzError.None)
                {
                    throw new Exception("DspMemRead: EzError = " + err.ToString());
                }
                else
                {
                    // A reply that is short only in its payload passes TransferDataToHardware and
                    // is caught by this check.
                    if(receiveBytes.Length != (numberOfReceiveBytes))
                    {
                        throw new Exception("DspMemRead: wrong number of data bytes returned");
                    }
                    receivePackedWordData = new ushort[numberOfDspWords];
                    uint byte1, byte2;
                    int index = 0;
                    for(int i = 0; i < receivePackedWordData.Length; i++)
                    {
                        byte1 = receiveBytes[index];
                        byte2 = receiveBytes[index+1];
                        // Words are rebuilt low byte first: bytes 0x34 then 0x12 give 0x1234.
                        receivePackedWordData[i] = (ushort)((byte2 << 8) | byte1); 
                        index += 2;
                    }
                }
                return receivePackedWordData;
            }
        }
        public void DspMemWrite(ushort dspStartAddress, ushort[] data)
        {
            lock( m_lockInOut )
            {
                if( data.Length > m_dspMemMaxNumberOfWordsPerTransfer ||
                    data.Length < 0 )
                {
                    throw new Exception("DspMemWrite: Too many data bytes requested from Endpoint");
                }
                // The request is the 6-byte header of command, start address and count, followed
                // by each word low byte first, so 3 words make a 12-byte request. No payload is
                // expected back.
                int byteLength = data.Length * 2 + 6;
                byte[]   sendBytes = new byte[byteLength];
                byte[]   tempBytes = UshortToLittleEndian((ushort)EzCommand.DspMemWrite);
                tempBytes.CopyTo(sendBytes, 0);
                tempBytes = UshortToLittleEndian(dspStartAddress);
                tempBytes.CopyTo(sendBytes, 2);
                tempBytes = UshortToLittleEndian((ushort)data.Length);
                tempBytes.CopyTo(sendBytes, 4);
                for(int i = 0; i < data.Length; i++)
                {
                    tempBytes = UshortToLittleEndian(data[i]);
                    Array.Copy(tempBytes, 0, sendBytes, i*2 + 6, 2);
                }
                byte[] receiveBytes;
                EzError err = TransferDataToHardware(sendBytes, 0, out receiveBytes);
                if (err == EzError.DspPowerOff)
                {
                    // do nothing that is OK, scope is already powered off
                }
                else if (err != EzError.None)
                {
                    throw new Exception("DspMemWrite: EzError = " + err.ToString());
                }
            }
        }
        public ushort Command(ushort scopeCommand, Instruction[] param)
        {
            ushort commandResult;
            lock( m_lockInOut )
            {
                int instructionLength = param.GetLength(0);
                // Each instruction adds an address word and a data word, so n instructions need 4n
                // + 6 bytes; 2 instructions give 14.
                int byteLength        = instructionLength * m_numberOfBytesInCypressWord * 2 + 6;
                byte[]    sendBytes   = new byte[byteLength];
                byte[]    tempBytes   = UshortToLittleEndian((ushort)EzCommand.H2lCommand);
                tempBytes.CopyTo(sendBytes, 0);
                tempBytes = UshortToLittleEndian(scopeCommand);
                tempBytes.CopyTo(sendBytes, 2);
                tempBytes = UshortToLittleEndian((ushort)instructionLength);
                tempBytes.CopyTo(sendBytes, 4);
                for(int i = 0; i < instructionLength; i++)
                {
                    int temp = i * 2;
                    tempBytes = UshortToLittleEndian(param[i].dspAddress);
                    // Instruction i puts its address at byte 4i + 6 and its data at byte 4i + 8,
                    // so instruction 1 uses bytes 10 and 12.
                    tempBytes.CopyTo(sendBytes, (temp+3)*m_numberOfBytesInCypressWord);
                    tempBytes = UshortToLittleEndian(param[i].dspData);
                    tempBytes.CopyTo(sendBytes, (temp+4)*m_numberOfBytesInCypressWord);
                }
                int numberOfReceiveBytes = m_numberOfBytesInCypressWord;
                byte[] receiveBytes;
                EzError err = TransferDataToHardware(sendBytes, numberOfReceiveBytes, out receiveBytes);
                // Unlike the other methods, this one turns a controller timeout into a result code
                // instead of an exception, and a powered-off scope into SubSystemOff. Otherwise
                // the 2-byte payload is the command's own result.
                switch(err)
                {
                    case EzError.DspPowerOff:
                        // do nothing that is OK, scope is already powered off
                        commandResult = (ushort)CalTable.CmdResult.SubSystemOff;
                        break;
                    case EzError.Timeout:   
                        commandResult = (ushort)CalTable.CmdResult.Timeout;
                        break;
                    case EzError.None:
                        if(receiveBytes.Length != numberOfReceiveBytes)
                        {
                            throw new Exception("Command: wrong number of data bytes returned");
                        }
                        commandResult = (ushort)((receiveBytes[1] << 8) | receiveBytes[0]);
                        break;
                    default:
                        throw new Exception("Command: EzError = " + err.ToString());
                }
            }
            return commandResult;
        }
        public StatusRead GetStatus()
        {
            StatusRead status = new StatusRead();
            lock (m_lockInOut)
            {
                byte[] sendBytes = new byte[] { (byte)EzCommand.GetStatus };
                // The status payload is 4 bytes: the firmware version low byte first, a power flag
                // byte and an interrupt-enable flag byte. Any nonzero flag byte counts as true.
                int numberOfReceiveBytes = 4;
                byte[] receiveBytes;
                EzError err = TransferDataToHardware(sendBytes, numberOfReceiveBytes, out receiveBytes);
                if (err == EzError.DspPowerOff)
                {
                    // do nothing that is OK, scope is already powered off
                    status.firmwareVersionNumber = 0;
                    status.labScopePower =  false;
                    status.irqEnabled =  false;
                }
                else if (err != EzError.None)
                {
                    throw new Exception("GetStatus: EzError = " + err.ToString());
                }
                else
                {
                    if (receiveBytes.Length != numberOfReceiveBytes)
                    {
                        throw new Exception("GetStatus: wrong number of data bytes returned");
                    }
                    status.firmwareVersionNumber = (ushort)((receiveBytes[1] << 8) | receiveBytes[0]);
                    status.labScopePower =  (receiveBytes[2] == 0) ? false : true;
                    status.irqEnabled =  (receiveBytes[3] == 0) ? false : true;
                }
            }
            return status;
        }
        public byte[] EepromRead(ushort eepromStartAddress, int numberOfBytes)
        {
            lock( m_lockInOut )
            {
                // Only the upper bound is checked here; a negative count reaches
                // TransferDataToHardware, which throws before anything is sent.
                if( numberOfBytes > m_eepromMaximumNumberOfBytesPerTransfer )
                {
                    throw new Exception("EepromRead: Too many data bytes requested from EEPROM");
                }
                byte[]   sendBytes = new byte[6];
                byte[]   tempBytes = UshortToLittleEndian((ushort)EzCommand.EepromRead);
                tempBytes.CopyTo(sendBytes, 0);
                tempBytes = UshortToLittleEndian(eepromStartAddress);
                tempBytes.CopyTo(sendBytes, 2);
                tempBytes = UshortToLittleEndian((ushort)numberOfBytes);
                tempBytes.CopyTo(sendBytes, 4);
                int numberOfReceiveBytes = numberOfBytes;
                byte[] receiveBytes = null;
                EzError err = TransferDataToHardware(sendBytes, numberOfReceiveBytes, out receiveBytes);
                // When the scope is off, receiveBytes stays null and null is returned to the
                // caller.
                if (err == EzError.DspPowerOff)
                {
                    // do nothing that is OK, scope is already powered off
                }
                else if (err != EzError.None)
                {
                    throw new Exception("EepromRead: EzError = " + err.ToString());
                }
                else
                {
                    if(receiveBytes.Length != numberOfReceiveBytes)
                    {
                        throw new Exception("EepromRead: wrong number of data bytes returned");
                    }
                }
                return receiveBytes;
            }
        }
        public void L2hInterruptDisable()
        {
            lock (m_lockInOut)
            {
                int byteLength = 1;
                byte[] sendBytes = new byte[byteLength];
                // A lone command byte with no payload expected; L2hInterruptEnable differs only in
                // the command code.
                sendBytes[0] = (byte)EzCommand.L2hIntOff;
                byte[] receiveBytes;
                EzError err = TransferDataToHardware(sendBytes, 0, out receiveBytes);
                if (err == EzError.DspPowerOff)
                {
                    // do nothing that is OK, scope is already powered off
                }
                else if (err != EzError.None)
                {
                    throw new Exception("L2hInterruptDisable: EzError = " + err.ToString());
                }
            }
        }
        public void L2hInterruptEnable()
        {
            lock (m_lockInOut)
            {
                int byteLength = 1;
                byte[] sendBytes = new byte[byteLength];
                sendBytes[0] = (byte)EzCommand.L2hIntOn;
                byte[] receiveBytes;
                EzError err = TransferDataToHardware(sendBytes, 0, out receiveBytes);
                if (err == EzError.DspPowerOff)
                {
                    // do nothing that is OK, scope is already powered off
                }
                else if (err != EzError.None)
                {
                    throw new Exception("L2hInterruptEnable: EzError = " + err.ToString());
                }
            }
        }
        #endregion
        
        #region Support Methods...

        /// <summary>
        /// Splits a value low byte first: 0x1234 becomes {0x34, 0x12}, and command code 0x03
        /// becomes {0x03, 0x00}.
        /// </summary>
        private byte[] UshortToLittleEndian(ushort data)
        {
            byte[] temp = new byte[2];
            temp[0] = (byte)(data & 0x00FF);
            temp[1] = (byte)((data >> 8) & 0x00FF);
            return(temp);
        }
        private EzError TransferDataToHardware(byte[] sendData, int numberOfReceiveDataBytes, out byte[] receiveData)
        {
            if(sendData == null)
                throw new Exception("TransferDataToHardware: null sendData array");
            if(sendData.Length < 1)
                throw new Exception("TransferDataToHardware: empty sendData array");
            if(numberOfReceiveDataBytes < 0)
                throw new Exception("TransferDataToHardware: numberOfReceiveDataBytes < 0");

            byte   sentDataCommandByte = sendData[0];
            // With no endpoints assigned there is nothing to talk to, so the call reports
            // DspPowerOff with a null payload instead of throwing.
            if (CyUsbLayer.InEndpoint == null || CyUsbLayer.OutEndpoint == null)
            {
                receiveData = null;
                return EzError.DspPowerOff;
            }
            //
            // Send the data
            //  
            int sendLength = sendData.Length;
            // The whole request has to fit in one out packet; larger requests throw rather than
            // being split.
            if(sendLength > CyUsbLayer.OutEndpoint.MaxPktSize)
            {
                throw new Exception(sentDataCommandByte.ToString() +  " TransferDataToHardware: Length > H2lOutEndpoint.MaxPktSize");
            }
            // The reply buffer is sized for the 12-byte header plus the expected payload, and that
            // total must fit in one in packet.
            int paddedReceiveLength = 6 * m_numberOfBytesInCypressWord + numberOfReceiveDataBytes;
            if(paddedReceiveLength > CyUsbLayer.InEndpoint.MaxPktSize)
            {
                throw new Exception(sentDataCommandByte.ToString() +  " TransferDataToHardware: Length > H2lInEndpoint.MaxPktSize");
            }

            bool xfer;
            // Any failure of the out transfer, including the exception raised here for a false
            // result, is caught and reported as DspPowerOff.
            try
            {
                xfer = CyUsbLayer.OutEndpoint.XferData(ref sendData, ref sendLength);
                if (xfer == false)
                {
                    throw new Exception(sentDataCommandByte.ToString() + " TransferDataToHardware: Failed USB Out XferData");
                }
            }
            catch
            {
                receiveData = null;
                return EzError.DspPowerOff;
            }
            //
            // Receive the data
            //  
            byte[] rBuffer = new byte[paddedReceiveLength];
            // The requested size is kept because the code treats paddedReceiveLength, after
            // XferData, as the count actually received.
            int paddedReceiveLength1 = paddedReceiveLength;
            try
            {
                xfer = CyUsbLayer.InEndpoint.XferData(ref rBuffer, ref paddedReceiveLength);
                if(xfer == false || rBuffer == null)
                {
                    throw new Exception(sentDataCommandByte.ToString() +  " TransferDataToHardware: Failed USB In XferData");
                }
            }
            catch
            {
                receiveData = null;
                return EzError.DspPowerOff;
            }
            // Replies shorter than the 12-byte header are rejected. A reply that is short only in
            // its payload passes and yields a shorter receiveData, which each caller checks.
            if (rBuffer.Length != paddedReceiveLength1 || 
                paddedReceiveLength < m_numberOfBytesInCypressWord*6)
            {
                throw new Exception(sentDataCommandByte.ToString() + " TransferDataToHardware: Invalid number of byets retured from H2lInEndpoint");
            }
            // Byte 2 of the header must echo the first byte of the request, which ties this reply
            // to the command just sent.
            byte returnDataCommandByte = rBuffer[2]; 
            if (returnDataCommandByte != sentDataCommandByte)
            {
                throw new Exception(sentDataCommandByte.ToString() + " TransferDataToHardware: Command response does not match Command expected");
            }
            
            byte returnDataErrorByte = rBuffer[3];
            // Only codes defined in EzError are accepted. The payload is returned for every
            // defined code, not just None, and is whatever followed the header: a 20-byte reply
            // gives 8 payload bytes.
            if(Enum.IsDefined(typeof(EzError), returnDataErrorByte))
            {
                receiveData = new byte[paddedReceiveLength - m_numberOfBytesInCypressWord*6];
                Array.Copy(rBuffer, m_numberOfBytesInCypressWord*6, receiveData, 0, receiveData.Length);
                return (EzError)(Enum.Parse(typeof(EzError), returnDataErrorByte.ToString()));
            }
            else
            {
                throw new Exception(sentDataCommandByte.ToString() + " TransferDataToHardware: Unknown Error Enumeration returned " + returnDataErrorByte.ToString());
            }
        }

        #endregion
        #region DSP Interrupt related Support Methods...

        public  DspInterruptResponse DspInterruptTransferIn(uint timeout)
        {
            lock( m_lockDspInterrupt ) 
            {
                DspInterruptResponse response = new DspInterruptResponse();
                if(CyUsbLayer.DspInterruptEndpoint != null)
                {
                    // The read expects one packet of
                    // CalTable.EmbeddedParameters.N_Interrupt_Parameters little-endian words, and
                    // it throws if that is larger than the endpoint packet size.
                    response.parameters = new ushort[(int)CalTable.EmbeddedParameters.N_Interrupt_Parameters];
                    int byteLength = response.parameters.Length * m_numberOfBytesInCypressWord;
                    if(byteLength > CyUsbLayer.DspInterruptEndpoint.MaxPktSize)
                    {
                        throw new Exception("DspInterruptTransferIn: DspInterruptEndpoint.MaxPktSize is too small");
                    }
                    byte[] receiveBytes = new byte[byteLength];
                    // The caller's timeout is set before every read because PurgeDspInterrupt sets
                    // its own short timeout on the same endpoint.
                    CyUsbLayer.DspInterruptEndpoint.TimeOut = timeout;
                    try
                    {
                        response.xfer = CyUsbLayer.DspInterruptEndpoint.XferData(ref receiveBytes, ref byteLength);

                        // The words are decoded only after a successful transfer; when XferData
                        // returns false the zero-filled array is left in place.
                        if (response.xfer == true)
                        {
                            uint lByte, hByte;
                            int index = 0;
                            for (int i = 0; i < response.parameters.Length; i++)
                            {
                                lByte = receiveBytes[index++];
                                hByte = receiveBytes[index++];
                                response.parameters[i] = (ushort)((hByte << 8) | lByte);
                            }
                        }
                    }
                    catch
                    {
                        response.xfer = false;
                        response.parameters = null;
                    }   
                }
                else
                {
                    response.xfer = false;
                    response.parameters = null;
                }
                return response;
            }
        }
        public  void PurgeDspInterrupt()
        {
            lock( m_lockDspInterrupt )
            {
                if(CyUsbLayer.DspInterruptEndpoint != null)
                {
                    try
                    {
                        bool xfer = false;
                        // The counter is checked before it is decremented, so up to six reads run
                        // (tries 5 down to 0) before the seventh pass throws. That exception and
                        // any read failure are caught below and ignored.
                        int tries = 5;
                        do
                        {
                            if (tries-- < 0)
                            {
                                throw new Exception("DspInterruptPurge: Cannot purge Endpoint Data");
                            }
                            int byteLength = CyUsbLayer.DspInterruptEndpoint.MaxPktSize;
                            byte[] receiveBytes = new byte[byteLength];
                            // A short timeout and a 1 ms pause make each read give up quickly when
                            // no packet is waiting; the loop ends at the first read that returns
                            // false.
                            CyUsbLayer.DspInterruptEndpoint.TimeOut = 3;
                            System.Threading.Thread.Sleep(1);
                            xfer = CyUsbLayer.DspInterruptEndpoint.XferData(ref receiveBytes, ref byteLength);
                        }
                        while(xfer);
                    }
                    catch
                    {
                    }
                }
            }
        }
        /// <summary>
        /// Takes neither lock, so it can run while DspInterruptTransferIn holds m_lockDspInterrupt
        /// inside a read. It returns the result of Abort, or true when there is no open endpoint to
        /// abort.
        /// </summary>
        public  bool CancelDspInterrupt()
        {
            bool ok = true;
            try
            {
                if(CyUsbLayer.DspInterruptEndpoint != null && 
                    !CyUsbLayer.DspInterruptEndpoint.hSafeDeviceHandle.IsClosed)
                {
                    ok = CyUsbLayer.DspInterruptEndpoint.Abort();
                }
                else
                {
                    ok = true;
                }
            }
            catch(System.ObjectDisposedException )
            {
                // A disposed device handle counts as success, and the endpoints are cleared in
                // CyUsbLayer so later calls see them as missing.
                ok = true;
                CyUsbLayer.ClearEndPoints();
            }
            return(ok);
        }

        #endregion
        #region Private Data...

        /// <summary>
        /// Serializes each request and reply pair on the command endpoints, since a reply is
        /// matched to its request only by the echoed command byte.
        /// </summary>
        private object m_lockInOut;
        /// <summary>
        /// Guards the interrupt endpoint for DspInterruptTransferIn and PurgeDspInterrupt,
        /// independently of command traffic.
        /// </summary>
        private object m_lockDspInterrupt;

        #endregion
    }
}
