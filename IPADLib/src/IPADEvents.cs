using System;

namespace IPADLib
{
    public class IPADException : Exception
    {
        public IPADException(string message) : base(message)
        {
        }

        public static IPADException GenerateError(string message)
        {
            return new IPADException(message);
        }
    }

    /// <summary>
    /// A card read: the status bytes of report 0x22 and the fields of report 0x23.
    /// Report 0x23 carries, after its two header bytes, length-prefixed fields in this order:
    /// Track1, Track2, Track3, EncTrack1, EncTrack2, EncTrack3, EncMP, MPSts, KSN.
    /// </summary>
    public class CardData
    {
        public readonly byte OpStatus;
        public readonly byte TrackStatus;
        public readonly byte Type;
        public byte[] Track1, Track2, Track3;
        public byte[] EncTrack1, EncTrack2, EncTrack3;
        public byte[] EncMP, MPSts, KSN;

        public CardData(byte opStatus, byte trackStatus, byte type)
        {
            OpStatus = opStatus;
            TrackStatus = trackStatus;
            Type = type;
        }

        public bool ParseData(byte[] data)
        {
            byte[][] fields = new byte[9][];
            int position = 2;
            for (int i = 0; i < fields.Length; i++)
            {
                if (position >= data.Length || position + 1 + data[position] > data.Length)
                {
                    return false;
                }
                fields[i] = new byte[data[position]];
                Array.Copy(data, position + 1, fields[i], 0, fields[i].Length);
                position += 1 + fields[i].Length;
            }
            Track1 = fields[0]; Track2 = fields[1]; Track3 = fields[2];
            EncTrack1 = fields[3]; EncTrack2 = fields[4]; EncTrack3 = fields[5];
            EncMP = fields[6]; MPSts = fields[7]; KSN = fields[8];
            return true;
        }
    }

    public class CardRequestCompleteEventArgs : EventArgs
    {
        public readonly CardData card;

        public CardRequestCompleteEventArgs(CardData card)
        {
            this.card = card;
        }

        public IPADStatus OpStatus { get { return (IPADStatus)card.OpStatus; } }

        public CardStatus CardStatus { get { return (CardStatus)card.TrackStatus; } }
    }

    public class GetKeyCompleteEventArgs : EventArgs
    {
        public readonly IPADStatus OpStatus;
        public readonly FunctionKey key;

        public GetKeyCompleteEventArgs(byte status, byte key)
        {
            OpStatus = (IPADStatus)status;
            this.key = (FunctionKey)key;
        }
    }

    public class SignatureCaptureCompleteEventArgs : EventArgs
    {
        public readonly IPADStatus OpStatus;
        public readonly byte[] buffer;

        public SignatureCaptureCompleteEventArgs(byte status, byte[] buffer)
        {
            OpStatus = (IPADStatus)status;
            this.buffer = buffer;
        }
    }

    public class DataBlockCompleteEventArgs : EventArgs
    {
        public readonly IPADStatus OpStatus;
        public readonly byte BlockType;
        public readonly byte[] buffer;

        public DataBlockCompleteEventArgs(byte status, byte blockType, byte[] buffer)
        {
            OpStatus = (IPADStatus)status;
            BlockType = blockType;
            this.buffer = buffer;
        }
    }

    public class DeviceStateChangeEventArgs : EventArgs
    {
        public readonly DeviceState State;
        public readonly SessionState Session;
        public readonly DeviceStatus Status;
        public readonly byte Certificate;
        public readonly byte Configuration;

        public DeviceStateChangeEventArgs(byte state, byte session, byte status, byte certificate, byte configuration)
        {
            State = (DeviceState)state;
            Session = (SessionState)session;
            Status = (DeviceStatus)status;
            Certificate = certificate;
            Configuration = configuration;
        }
    }

    /// <summary>
    /// Report 0x24: status, then the key serial number (10 bytes) and the encrypted PIN block (8 bytes).
    /// </summary>
    public class PINRequestCompleteEventArgs : EventArgs
    {
        public readonly IPADStatus OpStatus;
        public readonly byte[] KSN;
        public readonly byte[] EPB;

        public PINRequestCompleteEventArgs(byte[] data)
        {
            OpStatus = (IPADStatus)data[1];
            KSN = new byte[10];
            EPB = new byte[8];
            if (data.Length >= 2 + KSN.Length + EPB.Length)
            {
                Array.Copy(data, 2, KSN, 0, KSN.Length);
                Array.Copy(data, 2 + KSN.Length, EPB, 0, EPB.Length);
            }
        }
    }

    public class DisplayCompleteEventArgs : EventArgs
    {
        public readonly IPADStatus OpStatus;

        public DisplayCompleteEventArgs(byte status)
        {
            OpStatus = (IPADStatus)status;
        }
    }
}
