using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;

namespace IPADLib
{
    /// <summary>
    /// Events are also exposed to COM through IPADEvents.
    /// </summary>
    [ComSourceInterfaces(typeof(IPADEvents))]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class IPAD : HIDDevice
	{

        #region Enums
        // enumerated list of possible return cmds. 
        // The return cmd encodes the device state when the message was generated.
        protected enum Command : byte {
            msgack = 0x01,
            endsession = 0x02,
            startmsr = 0x03,
            getpin = 0x04,                
            cancel = 0x05,
            getsel = 0x06,
            dspmsg = 0x07,
            getsts = 0x08,
            setconfig = 0x09,
            getmsrdata = 0x0A,
            challenge = 0x0B,
            sendbitmap = 0x0C,
            sendtrandata = 0x0D,
            getkeyinfo = 0x0E,
            login      =0x0F,
            multipkt   = 0x10,
            getmanual = 0x11,
            startsig = 0x12,
            getsigdata = 0x13,
        };

        public enum Status : byte {
            OK = 0,
            UserCancel,
            Timeout,
            HostCancel,
            VerifyFail,
            KBSecurity,
            Err_Security = 0x80,
            Err_NotIdle,
            Err_NotValidParam,
        }

        #endregion Enums

        #region Events

        public event PINRequestCompleteEventHandler PINRequestCompleteEvent;
        public event CardRequestCompleteEventHandler CardRequestCompleteEvent;
        public event GetKeyCompleteEventHandler GetKeyCompleteEvent;
        public event DisplayCompleteEventHandler DisplayCompleteEvent;
        public event DeviceStateChangedEventHandler StateChangedEvent;
        public event DataBlockEventHandler DataBlockRcvdEvent;
        public event SignatureCaptureEventHandler SignatureCaptureCompleteEvent;
        #endregion Events

        #region Data Members
        CardData card;
        MemoryStream bigbuf;
        byte bigbufsts;
        byte bigbuftype;
        int bigbuflen;
        #endregion Data Member



        #region System Methods

        // public constructor
        public IPAD(){ }

        public void Close() {
            Dispose();
        }

        /// <summary>
        /// Any failure from the base connect is replaced by a generic exception, so the original
        /// cause is not passed on.
        /// </summary>
        public void Connect(String path) {
            if (string.IsNullOrEmpty(path)) {
                throw new ArgumentNullException();
            }
            try {
                base.Connect(path);
            } catch {
                throw new Exception("Could not find IPAD.");
            }
        }
        /// <summary>
        /// This routine handles USB Interrupt In input from the IPAD device.
        /// </summary>
        /// <param name="data">HIDReport input from the IPAD device</param>
        protected override void HandleAsyncInputReport(byte[] data) {
            byte cmd = data[0];
            switch (cmd) {
                case 0x21:
                    break;

                case 0x20: // response to get_status
                    // future possible notification about Permission changes
                    DeviceStateChangeEventArgs e = new DeviceStateChangeEventArgs(data[1], data[2], data[3], data[4], data[5]);
                    if (StateChangedEvent != null) StateChangedEvent(this, e);
                    break;

                case 0x22: // reading card

                    byte sts = data[1];
                    byte trk = data[2];
                    byte code = data[3];
                    card = new CardData(sts,trk,code);

                    // Status 0 means the swipe succeeded; the track data is fetched with a second
                    // request and comes back as report 0x23.
                    if (sts == 0) { // request card data
                        byte[] buf = new byte[2];
                        buf[0] = (byte)IPAD.Command.getmsrdata;
                        SendCommand(buf);
                    } else {
                        if (CardRequestCompleteEvent != null) {
                            CardRequestCompleteEventArgs i = new CardRequestCompleteEventArgs(card);
                            CardRequestCompleteEvent(this, i);
                        }
                    }
                    break;

                // Relies on `card` from a previous 0x22 report; the event is raised only when
                // ParseData accepts the data.
                case 0x23: // 35
                    // get the selected card info
                    cmd = data[1];
                    if (card.ParseData(data) && CardRequestCompleteEvent != null) {
                        CardRequestCompleteEventArgs i = new CardRequestCompleteEventArgs(card);
                        CardRequestCompleteEvent(this, i);
                    }
                    break;

                case 0x24: //  PIN entered or cancelled
                    if (PINRequestCompleteEvent != null) {
                        PINRequestCompleteEventArgs i = new PINRequestCompleteEventArgs(data);
                        PINRequestCompleteEvent(this, i);
                    }
                    break;

                case 0x25: 
                    // user has made a function key selection or session timed-out
                    // The 'data' param reflects this: 
                    //    - a value of 0 in data[1] indicates normal exit,
                    //    - while if a function key has been selected this value reflects:
                    //      - the key the was pressed, and
                    //      - 'data[2]' will contains the alpha ascii char associated with that key.
                    {
                        byte status = data[1];
                        byte key = data[2];
                        if (GetKeyCompleteEvent != null) {
                            GetKeyCompleteEventArgs i = new GetKeyCompleteEventArgs(status, key);
                            GetKeyCompleteEvent(this, i);
                        }
                    }
                    break;

                case 0x27: 
                    // The 'data' param reflects this exit route from the display message 
                    // session. 
                    //
                    // A value of 0 in data[1] indicates normal exit, which 
                    // is to be expected as no valid events for this command will cause
                    // and exit, pressing the 'ENTERKEY'.
                    {
                        byte status = data[1];
                        if (DisplayCompleteEvent != null) {
                            DisplayCompleteEventArgs i = new DisplayCompleteEventArgs(status);
                            DisplayCompleteEvent(this, i);
                        }
                    }
                    break;

                case 0x28:
                        // Response to startsig command, 
                        byte sigStatus = data[1];
                        // Little-endian length, e.g. data[3]=0x10 and data[4]=0x02 give 0x0210 =
                        // 528 bytes.
                        int bufsize = data[3] + (data[4] << 8);

                        // signature data available?
                        if (bufsize != 0 && (sigStatus == 0 || sigStatus == 2))
                        {
                            byte[] buf = new byte[2];
                            buf[0] = (byte)IPAD.Command.getsigdata; // get signature data  COMMAND 
                            SendCommand(buf);
                        }
                        else
                        if (SignatureCaptureCompleteEvent != null)
                        {
                            SignatureCaptureCompleteEventArgs i = new SignatureCaptureCompleteEventArgs(sigStatus,new byte[0]);
                            SignatureCaptureCompleteEvent(this, i);
                        }
                    
                    break;

                // The multi-packet stream has three stages: seqno 0 opens the buffer, later seqnos
                // append data, and 'c' delivers the result.
                case 0x29:
                    // update bigbuf and the appropriate size parametre
                    {
                        byte seqno = data[2];
                        // termination condition for response packet stream:
                        // the intAppBitmapMultiTermId (='c') value in position 
                        // 'intAppBitmapSeqNum' signals the termination
                        // of the multi-packet stream.
                        if (seqno == (int)'c')
                        {
                            if (bigbuf == null)
                            {
                                break;
                            }
                            // upon termination of the stream, the SigCapCompleteEvent is raised
                            if (bigbuftype == 0)
                            {
                                if (SignatureCaptureCompleteEvent != null)
                                {
                                    SignatureCaptureCompleteEventArgs i = new SignatureCaptureCompleteEventArgs(0,bigbuf.ToArray());

                                    SignatureCaptureCompleteEvent(this, i);
                                }

                            }
                            else
                            {
                                if (DataBlockRcvdEvent != null)
                                {
                                    DataBlockCompleteEventArgs i = new DataBlockCompleteEventArgs(0, bigbuftype, bigbuf.ToArray());
                                    DataBlockRcvdEvent(this, i);
                                }
                            }
                            bigbuf.Close();
                            bigbuf = null;
                            break;
                        }
                        // initialize the bigbuf
                        else if (seqno == 0)
                        {
                            bigbuftype = data[1];
                            bigbufsts = data[3];

                            // continue the big buffer operation?
                            if (bigbufsts == 0)
                            {
                                bigbuflen = data[4] + (data[5] << 8); // total size of packet stream
                                bigbuf = new MemoryStream(bigbuflen);
                            }
                            else
                            {
                                bigbuflen = 0;
                                if (DataBlockRcvdEvent != null)
                                {
                                    DataBlockCompleteEventArgs i = new DataBlockCompleteEventArgs(bigbufsts, bigbuftype, new byte[0]);
                                    DataBlockRcvdEvent(this, i);
                                }
                            }
                        }
                        else // bigbuf update and bigbuflen increment
                        {	// packet data size
                            byte size = data[3];
                            // Writes only when the stated size fits within the report after its
                            // 4-byte header; otherwise the packet is dropped.
                            if (bigbuf != null && bigbuf.CanWrite && data.Length >= 4 && size <= data.Length - 4)
                            {
                                bigbuf.Write(data, 4, size);
                            }
                        }
                    }
                    break;

                case 0x26:
                default:
                    break;
            }
        }
        #endregion

        #region IPAD Methods

        public void RequestSig(byte waitTime, Buzzer tones)
        {
            /*
                0 0x12 Request Signature Data Code
                1	UIRequest Time (seconds)0x00 = 64 seconds
                2	Input options
                0x00 = request signature
                0x01 = request signature for calibration 
                3 Tones 0x00 = No tones t 0x01 = Single beep
                0x02 = Double beep
		    */
            byte[] buf = new byte[4];
            buf[0] = (byte)Command.startsig; // request signature
            buf[1] = waitTime;
            buf[3] = (byte)tones;
            SendCommand(buf);
        }
        /// <summary>
        /// In buf[2], 0 means a normal signature and 1 means calibration.
        /// </summary>
        public void RequestSig(byte waitTime, byte options, Buzzer tones)
        {
            /*
                0 0x12 Request Signature Data Code
                1	UIRequest Time (seconds)0x00 = 64 seconds
                2	Input options
                0x00 = request signature
                0x01 = request signature for calibration 
                3 Tones 0x00 = No tones t 0x01 = Single beep
                0x02 = Double beep
		    */
            byte[] buf = new byte[4];
            buf[0] = (byte)Command.startsig; // request signature
            buf[1] = waitTime;
            buf[2] = options; // normally 0
            buf[3] = (byte)tones;

            SendCommand(buf);
        }

        public void CalibrateSigCap(byte waitTime)
        {
            /*
                0 0x12 Request Signature Data Code
                1	UIRequest Time (seconds)0x00 = 64 seconds
                2	Input options
                0x00 = request signature
                0x01 = request signature for calibration 
                3 Tones 0x00 = No tones t 0x01 = Single beep
                0x02 = Double beep
		    */
            byte[] buf = new byte[4];
            buf[0] = (byte)Command.startsig; // request signature
            buf[1] = waitTime;
            buf[2] = 1; // for calibration
            SendCommand(buf);
        }

        public void RequestPIN(byte waitTime, PinMsg pinMsg, byte min, byte max,
                                Buzzer tones, byte options) {
            // Packs the length range into one byte: max goes in the high nibble and min in the
            // low, so min 4 and max 12 give 0xC4; either value must be at most 15.
            byte intPinLenRange = (byte)((max << 4) | min);
            byte[] buf = new byte[6];
            buf[0] = (byte)Command.getpin; // get PIN
            buf[1] = waitTime;
            buf[2] = (byte)pinMsg;
            buf[3] = intPinLenRange;
            buf[4] = (byte)tones;
            buf[5] = options;
            SendCommand(buf);
        }
		public void RequestCard(byte waitTime, CardMsg cardMsg, Buzzer tones) {
            byte[] buf = new byte[4];
			buf[0] = (byte)Command.startmsr; // start MSR
			buf[1] = waitTime;
			buf[2] = (byte)cardMsg;
			buf[3] = (byte)tones;
            SendCommand(buf);
		}
        public void RequestManualCardData(byte waitTime, Buzzer tones)
        {
            /*
                0 Cmd 0x11 (Manual Card Data Cmd)
                1 0x00 – 64 seconds Timeout (seconds)
		        2 		0x00 = no masking
                        0x80 = Mask PAN in record
                        0x20 = Terminate on Manual Enter
                3 Tones 0x00 = No tones
			            0x01 = Single beep
			            0x02 = Double beep
            */
            byte[] buf = new byte[4];
            buf[0] = (byte)Command.getmanual; 
            buf[1] = waitTime; 
            buf[3] = (byte)tones;
            SendCommand(buf);
        }
        public void RequestManualCardData(byte waitTime, byte options, Buzzer tones)
        {
            /*
                0 Cmd 0x11 (Manual Card Data Cmd)
                1 0x00 – 64 seconds Timeout (seconds)
		        2 		0x00 = no masking
                        0x80 = Mask PAN in record
                        0x20 = Terminate on Manual Enter
                3 Tones 0x00 = No tones
			            0x01 = Single beep
			            0x02 = Double beep
            */
            byte[] buf = new byte[4];
            buf[0] = (byte)Command.getmanual; 
            buf[1] = waitTime; 
            buf[2] = options;
            buf[3] = (byte)tones;

            SendCommand(buf);
        }
        /// <summary>
        /// Selection command 0x06 with message 1 (amount) and key mask 0x06 (Middle | Right).
        /// </summary>
        public void ConfirmAmount(byte waitTime, Buzzer tones)
        {
            byte[] buf = new byte[5];
            buf[0] = (byte)Command.getsel; 
            buf[1] = waitTime; 
            buf[2] = (byte)ResponseMsg.AmountOk; 
            buf[3] = 0x06;
            buf[4] = (byte)tones;
            SendCommand(buf);
        }
        /// <summary>
        /// Message 0 with key mask 0x05 (Left | Right) offers the credit/debit choice.
        /// </summary>
        public void SelectCreditDebit(byte waitTime, Buzzer tones)
        {
            byte[] buf = new byte[5];
            buf[0] = (byte)Command.getsel; 
            buf[1] = waitTime; 
            buf[3] = 0x05;
            buf[4] = (byte)tones;
            SendCommand(buf);
        }
        public void GetResponse(byte waitTime, ResponseMsg selectMsg, KeyMask mask, Buzzer tones)
        {
            byte[] buf = new byte[5];
            buf[0] = (byte)Command.getsel; 
            buf[1] = waitTime;
            buf[2] = (byte) selectMsg;
            buf[3] = (byte) mask;
            buf[4] = (byte)tones;
            SendCommand(buf);
        }
		/// <summary>
		/// The 20-byte report is zero-padded after the message code.
		/// </summary>
		public void Display(byte waitTime, DisplayMsg message) {
            byte[] buf = new byte[20];
			buf[0] = (byte) Command.dspmsg; // display message
			buf[1] = waitTime;
			buf[2] = (byte)message;
            SendCommand(buf);
		}
		public void CancelOperation() {
            byte[] buf = new byte[2];
			buf[0] = (byte) Command.cancel; // cancel operation
            SendCommand(buf);
		}
		public void GetStatus() {
            byte[] buf = new byte[2];
            buf[0] = (byte)Command.getsts; // get device status
            SendCommand(buf);
        }

        public void EndSession() {
            byte[] buf = new byte[2];
			buf[0] = (byte) Command.endsession; // end message
            SendCommand(buf);
		}
		public void EndSession(byte idlemsg) {
            byte[] buf = new byte[2];
            buf[0] = (byte)Command.endsession; // end message
			buf[1] = idlemsg;
            SendCommand(buf);
		}
        public void SendPAN(String AcctNum)
        {
            if (AcctNum == null)
            {
                throw new ArgumentNullException();
            }
            if (AcctNum.Length == 0)
            {
                throw new ArgumentException("No value is specified", "AcctNum");
            }
            // A fixed 25-byte report whose data starts at offset 3, so an account number longer
            // than 22 characters overflows it.
            byte[] buf = new byte[20 + 5];
            Encoding enc = new ASCIIEncoding();
            byte[] textBytes;
            //
            // send the account number string
            //
            buf[0] = (byte)Command.sendtrandata; //SEND TRAN DATA
            buf[1] = 0x01; // open session
            buf[2] = (byte)AcctNum.Length; // 
            textBytes = enc.GetBytes(AcctNum);
            Array.Copy(textBytes, 0, buf, 3, textBytes.Length);
            SendCommand(buf);
        }

        public void SendAmount(AmountType amountType, String amount)
        {
            if (amount == null) { throw new ArgumentNullException(); } 
            if (amount.Length == 0) { throw new ArgumentException("amount: No value is specified", "amount"); } 
            // The 11-character limit keeps the amount inside the report, which starts data at
            // offset 4.
            if (amount.Length > 11) { throw new ArgumentException("amount: The value length cannot be greater than 11 characters", "amount"); }

            byte[] buf = new byte[20+5];
            Encoding enc = new ASCIIEncoding();
            byte[] textBytes;//
            // send the Amount string
            //
            buf[0] = (byte)Command.sendtrandata; //SEND TRAN DATA
            buf[1] = 0x00; // open session
            buf[2] = (byte)amount.Length; // 
            if (amountType == AmountType.Credit)
                buf[3] = 0x67; // amount-type (credit)
            else if (amountType == AmountType.Debit)
                buf[3] = 0x68; // amount-type (debit)
            else
                buf[3] = (byte)amountType;
            // convert the string to byte array
            textBytes = enc.GetBytes(amount);
            Array.Copy(textBytes, 0, buf, 4, textBytes.Length);
            SendCommand(buf);
        }

        /// <summary>
        /// A header packet with sequence 0 carries the total length; data follows in 60-byte chunks
        /// numbered from 1.
        /// </summary>
        public void SendMultiData(byte cmd, byte[] block)
        {
            byte[] buf = new byte[64];
            buf[0] = (byte)Command.multipkt; // MULTI-PACKET DATA SEND COMMAND 0x10
            buf[1] = cmd;
            buf[2] = 0;
            buf[3] = (byte)(block.Length & 0xff);
            buf[4] = (byte)(block.Length >> 8);
            SendCommand(buf);
            using (MemoryStream bmp = new MemoryStream(block))
            {
                int seqNo = 1;
                int cnt;
                do {
                    buf[2] = (byte)seqNo++; // SEQ_NO;
                    cnt = bmp.Read(buf, 4, 60);
                    buf[3] = (byte)cnt; // set the number of data bytes in this packet
                    // send the packet
                    if (cnt > 0) { 
                        SendCommand(buf);
                    }
                } while (cnt == 60);
            }
        }
        
        public void SendBitmap(int slot, byte flag, byte[] data)
        {
            // A non-zero flag uploads the bitmap bytes before the store command.
            if (flag > 0) { SendMultiData(0x0C, data); }
            // command 0x0C is the Send Bitmap Data command
            byte[] buf = new byte[3];
            buf[0] = (byte)Command.sendbitmap; // send bitmap command
            // Slots are 1-based for callers, so slot 1 is sent as 0.
            buf[1] = (byte)(slot-1);
            buf[2] = flag;
            SendCommand(buf);
        }

        public void SendSpecialCmd(byte[] data) { SendCommand(data); }

        public byte[] GetUserConfig()
        {
            byte[] buf = new byte[9];
            buf[0] = (byte)Command.setconfig;
            GetFeature(ref buf);
            return buf;
        }
		#endregion IPAD Methods

        #region HIDDevice Methods

        /// <summary>
        /// Each command is followed by a feature-report read; the device must report status 0 and
        /// echo the command code, or an exception is thrown.
        /// </summary>
        protected void SendCommand(byte[] data) {
            try {
                SendFeature(data);
            } catch(Exception x) {
                throw new IPADException(x.Message);
            }
            // Read output report to check for IPAD value resulting from the last command
            byte[] buf = new byte[FeatureReportLength + 1];
            // Report ID 1 carries the result of the last command.
            buf[0] = 1;
            GetFeature(ref buf);
            if (buf[1] != 0 || buf[2] != data[0]) { // something failed...
                throw new IPADException( String.Format("IPAD Command {0} failed with device error = 0x{1:X2}", buf[2], buf[1]));
            }
        }
        protected override void Dispose(bool bDisposing) {
            base.Dispose(bDisposing);
        }

        #endregion HIDDevice Methods
    }
}
