/*
 * Drives a USB measurement card through the CyUSB control endpoint. Init detects one of two card
 * types by vendor and product ID, loads byte tables into card memory, toggles the reset register
 * and then writes default settings. Every register access is a vendor control request whose setup
 * Value carries the card address. All accesses share the OK flag, so after the first failed
 * transfer every later call returns false without touching the card until GetUSBCardInfo or Init
 * sets it again. The range setters record what they wrote in KanalINABereich and BereichBuffer,
 * and RealtimeData reads eight raw 16-bit samples and scales them by those recorded ranges.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using CyUSB;


namespace USBKarteLib
{
	public class CUSBKarte
	{
		/// <summary>
		/// SetMode sends these numbers as the raw byte value, and its check also lets 1 through.
		/// </summary>
		public enum TMode
		{
			StartRealtime = 2,
			Ready = 3,
		}
		/// <summary>
		/// GetControlByte maps each value to the byte written to a channel register, and
		/// SetKanalBereich rejects numbers outside 0..4.
		/// </summary>
		public enum TRange
		{
			off = 0,
			bip_4V = 1,
			bip_2V = 2,
			unip_4V = 3,
			unip_2V = 4, 
		}
		/// <summary>
		/// SetKanalINABereich turns each value into a TRange control byte plus a step of 0, 1 or 2,
		/// and RealtimeData divides channel 0 by a factor chosen per value.
		/// </summary>
		public enum TRangeINA
		{
			off = 0,
			bip_800mV = 1,
			bip_400mV = 2,
			bip_200mV = 3,
			bip_100mV = 4,
			bip_50mV = 5,
			bip_25mV = 6,
			unip_800mV = 7,
			unip_400mV = 8,
			unip_200mV = 9,
			unip_100mV = 10,
			unip_50mV = 11,
			unip_25mV = 12,
		}

		/// <summary>
		/// Registers are offsets from these bases: digital out 0x7F6, digital in 0x7F7, analog out
		/// 0x7F8, channel 0 range 0x7EE with its step at 0x7ED, and channels 1–7 at 0x7EF–0x7F5;
		/// realtime samples are read from 0x800.
		/// </summary>
		const int Steueradresse = 0x800;
		const int Leseadresse = 0x800;
		/// <summary>
		/// SetMode writes to 0x80B - 17 = 0x7FA.
		/// </summary>
		const int Speicheradresse = 0x80B;

		CyControlEndPoint CtrlEndPt = null;
		/// <summary>
		/// Starts false, so every access fails until GetUSBCardInfo finds a matching card; any
		/// failed transfer clears it again.
		/// </summary>
		bool OK = false;
		byte CardType = 0;
		/// <summary>
		/// Set to 0x7F92 for type 1 and 0xE600 for type 2; Init writes 1 and 0 to it around loading
		/// and configuration.
		/// </summary>
		ushort ResetRegister;
		/// <summary>
		/// Shadow of the last output byte, needed because the outputs can only be written as a
		/// whole byte and SetDigitalOut_Port changes one bit.
		/// </summary>
		byte DigitalOut_ByteValue = 0;

		/// <summary>
		/// Defaults to off, so RealtimeData reports channel 0 as 0 until SetKanalINABereich
		/// succeeds.
		/// </summary>
		TRangeINA KanalINABereich;
		string caption = "Copyright Info 15.12.10";
		string Info = "";
		/// <summary>
		/// Indexes 1–7 match channel numbers and index 0 is never written or read; all start as
		/// off, so unset channels read 0.
		/// </summary>
		TRange[] BereichBuffer = new TRange[8];

		/// <summary>
		/// Uses the first device in the list and keeps its control endpoint; returns 1 or 2 and
		/// sets OK only when the vendor and product IDs match one of the two card versions,
		/// otherwise returns 0 and leaves OK as it was.
		/// </summary>
		public int GetUSBCardInfo()
		{
			USBDeviceList USBDevices = new USBDeviceList(CyConst.DEVICES_CYUSB);
			// Any of the returned USBDeviceList items are castable as a USBDevice object.
			CyUSBDevice MyDevice = USBDevices[0] as CyUSBDevice ;

			USB_DEVICE_DESCRIPTOR myDeviceDescriptor = new USB_DEVICE_DESCRIPTOR();

			if (MyDevice != null)
			{
				CtrlEndPt = MyDevice.ControlEndPt;
				MyDevice.GetDeviceDescriptor(ref myDeviceDescriptor);

				// check for card version 1.1
				if ((myDeviceDescriptor.idVendor == 0x547) && (myDeviceDescriptor.idProduct == 0x2131))
				{
					CardType = 1;
					ResetRegister = 0x7f92;
					OK = true;
					return 1;
				}
				// check for card version 2.0
				else if ((myDeviceDescriptor.idVendor == 0x4B4) && (myDeviceDescriptor.idProduct == 0x8613))
				{
					CardType = 2;
					ResetRegister = 0xe600;
					OK = true;
					return 2;			
				}
			}
			
			return 0;
		}

		/// <summary>
		/// Sends one byte as vendor request 0xA0 with the address in the setup Value field and
		/// Index 0; the transfer result becomes OK, so one failure disables all later accesses.
		/// </summary>
		public bool WriteRegister(ushort Adresse, byte Value)
		{
			if (OK)
			{
				CtrlEndPt.Target = CyConst.TGT_DEVICE;
				CtrlEndPt.ReqType = CyConst.REQ_VENDOR;
				CtrlEndPt.Direction = CyConst.DIR_TO_DEVICE;
				CtrlEndPt.ReqCode = 0xA0;
				CtrlEndPt.Value=Adresse;
				CtrlEndPt.Index=0;
				byte[] buf = new byte[1];
				buf[0] = Value;
				int length = (int) buf.Length;
				OK = CtrlEndPt.XferData(ref buf, ref length);
				return OK;
			}
			else
				return false;
		}

		/// <summary>
		/// Same request as WriteRegister, but ByteZahl sets how many bytes of buf go out starting
		/// at Startregister.
		/// </summary>
		private bool  WriteByteArray(ushort Startregister, byte[] buf, int ByteZahl)
		{
			if (OK)
			{
				CtrlEndPt.Target = CyConst.TGT_DEVICE;
				CtrlEndPt.ReqType = CyConst.REQ_VENDOR;
				CtrlEndPt.Direction = CyConst.DIR_TO_DEVICE;
				CtrlEndPt.ReqCode = 0xA0;
				CtrlEndPt.Value=Startregister;
				CtrlEndPt.Index=0;
				int length = ByteZahl;
				OK = CtrlEndPt.XferData(ref buf, ref length);

				return OK;
			}
			else
				return false;
		}

		/// <summary>
		/// Always hands back a fresh zero-filled array of ByteZahl bytes, so callers get zeros
		/// rather than null when OK is false.
		/// </summary>
		private bool ReadByteArray(ushort Startregister, out byte[] buf, int ByteZahl)
		{	
			byte[] Wert=new Byte[ByteZahl];

			for (int i=0; i<ByteZahl; i++) Wert[i] =(byte) 0;
			if (OK)
			{
				CtrlEndPt.Target = CyConst.TGT_DEVICE;
				CtrlEndPt.ReqType = CyConst.REQ_VENDOR;
				CtrlEndPt.Direction = CyConst.DIR_FROM_DEVICE;
				CtrlEndPt.ReqCode = 0xA0;
				CtrlEndPt.Value=Startregister;
				CtrlEndPt.Index=0;
				int length = ByteZahl;
				OK = CtrlEndPt.XferData(ref Wert, ref length);
				buf = Wert;
				return OK;
			}
			else
			{
				buf=Wert;
				return false;				
			}
		}

		/// <summary>
		/// Reads two bytes starting one address below Adresse and returns the second: for 0x7F7 the
		/// request starts at 0x7F6 and buf[1] holds the byte at 0x7F7.
		/// </summary>
		private bool ReadRegister(ushort Adresse, out byte Value)
		{
			if (OK)
			{
				CtrlEndPt.Target = CyConst.TGT_DEVICE;
				CtrlEndPt.ReqType = CyConst.REQ_VENDOR;
				CtrlEndPt.Direction = CyConst.DIR_FROM_DEVICE;
				CtrlEndPt.ReqCode = 0xA0;
				CtrlEndPt.Value=(ushort) (Adresse-1);
				CtrlEndPt.Index=0;
				byte[] buf = new byte[2];
				int length = (int) buf.Length;
				OK = CtrlEndPt.XferData(ref buf, ref length);
				Value = (byte) buf[1];
				return OK;
			}
			else
			{
				Value=0;
				return false;
			}
		}

		/// <summary>
		/// Off and any other value give 0; SetKanalBereich adds the channel number to this byte, so
		/// bip_4V on channel 3 becomes 0x58 + 3 = 0x5B.
		/// </summary>
		private byte GetControlByte(TRange Bereich)
		{
			switch(Bereich)
			{
				case TRange.unip_4V: return 0x50;
				case TRange.unip_2V: return 0x40;
				case TRange.bip_4V : return 0x58;
				case TRange.bip_2V : return 0x48;
				default: return 0;
			}
		}

		public bool SetMode(TMode Value) 
		{
			if (((int)Value<1)||(Value>TMode.Ready)) return false;

			if (OK) OK=WriteRegister(Speicheradresse-17,(byte)Value);

			return OK;	
		}

		public bool SetDigitalOut_Byte(byte OutValue)
		{
			if (OutValue>255) return false;

			if (OK) 
			{
				// The card gets the inverted byte, so OutValue 0x05 is written as 0xFA; the shadow
				// is updated even if this write fails, but not when OK was already false.
				OK=WriteRegister(Steueradresse-10,(byte)(255-OutValue));
				DigitalOut_ByteValue=OutValue;
			}

			return OK;
		}

		public bool SetDigitalOut_Port(byte Port, bool Value)
		{
			if ((Port<0)||(Port>7)) return false;

			if (Value) 
			{
				// Math.Pow(2,Port) builds the mask: Port 3 gives 0x08, so shadow 0x01 becomes 0x09
				// and the card receives 0xF6.
				DigitalOut_ByteValue |= Convert.ToByte(Math.Pow(2,Port));
				return SetDigitalOut_Byte(DigitalOut_ByteValue);
			}
			else 
			{
				// Clears the bit, e.g. shadow 0x09 with Port 0 becomes 0x08; the shadow changes
				// before the write, so it keeps the new bit even when OK is false and nothing is
				// sent.
				DigitalOut_ByteValue = (byte)(DigitalOut_ByteValue & (255 - (byte) Math.Pow(2,Port)));
				return SetDigitalOut_Byte(DigitalOut_ByteValue);
			}
		}

		
		/// <summary>
		/// Returns the input byte at 0x7F7 unchanged, or 0 when OK is false.
		/// </summary>
		public bool GetDigitalIn_Byte(out byte InValue)
		{
		
			byte D_in = 0;

			if (OK) OK=ReadRegister(Steueradresse-9,out D_in);
				
			InValue = D_in;
			return OK;

		}

		public bool GetDigitalIn_Port(byte Port, out bool Value)
		{
		
			byte Bitmaske,Ergebnis;
			byte D_in = 0;

			if (OK) OK=ReadRegister(Steueradresse-9,out D_in);

			// Port 2 gives mask 0x04; with D_in 0x05 the AND yields 0x04, so Value is true. When
			// OK is false D_in stays 0 and Value is false.
			Bitmaske=Convert.ToByte(Math.Pow(2,Port));
			Ergebnis = (byte) (D_in & Bitmaske);
			if (Ergebnis==Bitmaske) Value = true;
			else Value = false;
			return OK;
		}

		/// <summary>
		/// The 12-bit value 0..0xFFF is sent high byte first, e.g. 0x9A3 gives 0x09 then 0xA3; both
		/// outputs use the same 3-byte write at 0x7F8, and the third byte, 0xF0 here and 0xF1 in
		/// SetAnalogOut2, selects the output.
		/// </summary>
		public bool SetAnalogOut1(ushort Spannung)
		{
			byte[] PufferAusgabe=new byte[3];

			if ((Spannung<0)|(Spannung>0xFFF)) return false;

			byte MSB = (byte) (Spannung/256);
			byte LSB = (byte) (Spannung%256);

			PufferAusgabe[0]=MSB;
            PufferAusgabe[1]=LSB;
			PufferAusgabe[2]=0xF0;

			if (OK) OK=WriteByteArray(Steueradresse - 8, PufferAusgabe, 3);
			return OK;
		}

		public bool SetAnalogOut2(ushort Spannung)
		{
			byte[] PufferAusgabe=new byte[3];

			if ((Spannung<0)|(Spannung>0xFFF)) return false;

			byte MSB = (byte) (Spannung/256);
			byte LSB = (byte) (Spannung%256);

			PufferAusgabe[0]=MSB;
			PufferAusgabe[1]=LSB;
			PufferAusgabe[2]=0xF1;

			if (OK) OK=WriteByteArray(Steueradresse - 8, PufferAusgabe, 3);
			return OK;
		}

		/// <summary>
		/// Each range writes a control byte to 0x7EE and a step to 0x7ED: 800/400 mV use step 0,
		/// 200/100 mV step 1 and 50/25 mV step 2, with the larger of each pair using the 4 V byte
		/// and the smaller the 2 V byte. OK ends as the result of the second write; off writes
		/// nothing but is still recorded, and an undefined value sets OK false.
		/// </summary>
		public bool SetKanalINABereich(TRangeINA BereichValue)
		{
			if (OK) 
			{
				switch(BereichValue)
				{
					case TRangeINA.bip_800mV : OK=WriteRegister(Steueradresse-18, GetControlByte(TRange.bip_4V));
						OK = WriteRegister(Steueradresse-19, 0);
						break;

					case TRangeINA.bip_400mV : OK=WriteRegister(Steueradresse-18, GetControlByte(TRange.bip_2V));
						OK = WriteRegister(Steueradresse-19, 0);
						break;

					case TRangeINA.bip_200mV : OK=WriteRegister(Steueradresse-18, GetControlByte(TRange.bip_4V));
						OK = WriteRegister(Steueradresse-19, 1);
						break;

					case TRangeINA.bip_100mV : OK=WriteRegister(Steueradresse-18, GetControlByte(TRange.bip_2V));
						OK = WriteRegister(Steueradresse-19, 1);
						break;

					case TRangeINA.bip_50mV : OK=WriteRegister(Steueradresse-18, GetControlByte(TRange.bip_4V));
						OK = WriteRegister(Steueradresse-19, 2);
						break;

					case TRangeINA.bip_25mV : OK=WriteRegister(Steueradresse-18, GetControlByte(TRange.bip_2V));
						OK = WriteRegister(Steueradresse-19, 2);
						break;

					case TRangeINA.unip_800mV : OK=WriteRegister(Steueradresse-18, GetControlByte(TRange.unip_4V));
						OK = WriteRegister(Steueradresse-19, 0);
						break;

					case TRangeINA.unip_400mV : OK=WriteRegister(Steueradresse-18, GetControlByte(TRange.unip_2V));
						OK = WriteRegister(Steueradresse-19, 0);
						break;

					case TRangeINA.unip_200mV : OK=WriteRegister(Steueradresse-18, GetControlByte(TRange.unip_4V));
						OK = WriteRegister(Steueradresse-19, 1);
						break;

					case TRangeINA.unip_100mV : OK=WriteRegister(Steueradresse-18, GetControlByte(TRange.unip_2V));
						OK = WriteRegister(Steueradresse-19, 1);
						break;

					case TRangeINA.unip_50mV : OK=WriteRegister(Steueradresse-18, GetControlByte(TRange.unip_4V));
						OK = WriteRegister(Steueradresse-19, 2);
						break;

					case TRangeINA.unip_25mV : OK=WriteRegister(Steueradresse-18, GetControlByte(TRange.unip_2V));
						OK = WriteRegister(Steueradresse-19, 2);
						break;

					case TRangeINA.off :
						break;

					default: OK = false;
						break;
				}
			}

			// Recorded only on success, because RealtimeData picks the channel 0 divisor from it.
			if (OK) KanalINABereich=BereichValue;

			return OK;
		}

		/// <summary>
		/// Accepts channels 1..7 and writes control byte plus channel to 0x7EE + Kanal, so bip_4V
		/// on channel 3 writes 0x5B to 0x7F1.
		/// </summary>
		public bool SetKanalBereich(TRange BereichValue, byte Kanal)
		{	
			if ((Kanal<1)|(Kanal>7)||((int)BereichValue<0)||((int)BereichValue>4)) return false;

			if (OK) OK=WriteRegister((ushort)(Steueradresse-18+Kanal),(byte)(GetControlByte(BereichValue)+Kanal));
			if (OK) 
			{
				// Stores the range under the channel number so RealtimeData can scale that sample.
				switch(Kanal)
				{
					case 1 : BereichBuffer[1]=BereichValue;
						break;

					case 2 : BereichBuffer[2]=BereichValue;
						break;

					case 3 : BereichBuffer[3]=BereichValue;
						break;

					case 4 : BereichBuffer[4]=BereichValue;
						break;

					case 5 : BereichBuffer[5]=BereichValue;
						break;

					case 6 : BereichBuffer[6]=BereichValue;
						break;

					case 7 : BereichBuffer[7]=BereichValue;
						break;
				}
			}
			return OK;
		}

		/// <summary>
		/// Buffer gets an 8-element zero array before any transfer, so the caller always receives 8
		/// values, all 0 if OK was false or the read failed.
		/// </summary>
		public bool RealtimeData(out float[] Buffer)
		{
			byte[] MerkArray=new Byte[50]; 
			float[] MerkBuffer;

			int lenread,startbyte,j;
			byte counter=0;
			int Spannungs_int;
			float[] SpannungsWert = new float[8];

			MerkBuffer = SpannungsWert;

			startbyte=11;

			// Reads 27 bytes from 0x800; bytes 11–26 hold the eight samples.
			lenread=16+startbyte;
		
			Buffer=MerkBuffer;

			if (OK)
			{	
				OK = ReadByteArray(Leseadresse, out MerkArray, lenread); 
				if (!OK) return false;

				j=0;
				// Counter runs 11, 13, … 25, giving eight big-endian pairs, one per channel 0–7.
				for(counter=(byte)(startbyte);counter<=lenread-2;counter+=2)
				{	
					Spannungs_int=MerkArray[counter]*256+MerkArray[counter+1];

					// Values above 4096 are taken as negative 16-bit two's complement: 0xFF38 =
					// 65336 becomes -200, while 4096 itself stays positive.
					if (Spannungs_int>4096) Spannungs_int-=65536;

					Buffer[j]= Spannungs_int;
					
					j++;
				}
				// Reused as the sample count, 8, for the scaling loop.
				lenread=j;
			
				// Umrechnen des Strommessers bipolar
				switch(KanalINABereich)
				{
					// Channel 0 is divided by the factor of the recorded range, e.g. raw 1000
					// gives 400 in bip_800mV and 6.25 in unip_25mV; off forces 0.
					case TRangeINA.bip_800mV: Buffer[0]=(float) (Buffer[0]/2.5);
						break;
					case TRangeINA.bip_400mV: Buffer[0]=(float) (Buffer[0]/5);
						break;
					case TRangeINA.bip_200mV: Buffer[0]=(float) (Buffer[0]/9.64);
						break;
					case TRangeINA.bip_100mV: Buffer[0]=(float) (Buffer[0]/19.29);
						break;
					case TRangeINA.bip_50mV: Buffer[0]=(float) (Buffer[0]/40);
						break;
					case TRangeINA.bip_25mV: Buffer[0]=(float) (Buffer[0]/80);
						break;
					case TRangeINA.off: Buffer[0]=(float) 0;
						break;
					case TRangeINA.unip_800mV: Buffer[0]=(float) (Buffer[0]/5);
						break;
					case TRangeINA.unip_400mV: Buffer[0]=(float) (Buffer[0]/10);
						break;
					case TRangeINA.unip_200mV: Buffer[0]=(float) (Buffer[0]/19.29);
						break;
					case TRangeINA.unip_100mV: Buffer[0]=(float) (Buffer[0]/38.57);
						break;
					case TRangeINA.unip_50mV: Buffer[0]=(float) (Buffer[0]/80);
						break;
					case TRangeINA.unip_25mV: Buffer[0]=(float) (Buffer[0]/160);
						break;
				}

				// Umrechnen der anderen Kanaele
				j=1;
				// Channels 1–7 follow their recorded range: unip_2V halves, bip_4V doubles, off
				// zeroes, and bip_2V and unip_4V stay raw.
				for (int i=1; i<lenread; i++)
				{
					// Unipolar
					if (BereichBuffer[i]==TRange.unip_2V) Buffer[i]=Buffer[i]/2;
					// Bipolar
					if (BereichBuffer[i]==TRange.bip_4V) Buffer[i]=Buffer[i]*2;
					if (BereichBuffer[i]==TRange.off) Buffer[i]=0;
				}
			}
			return OK;
		}

		/// <summary>
		/// Returns the card type 1 or 2 on success, 0 if no card matched or any step failed; it
		/// shows a Windows Forms message box, which blocks until the user closes it.
		/// </summary>
		public int Init()
		{
			byte[] ArrayHighAdress={0x02,0x11,0x64};
			byte[] DataControl={0x78,0x7F,0xE4,0xF6,0xD8,0xFD,0x75,0x81,0x0D,0x02,0x10,0x04};
			byte[] DataMessagePart1={0xEB,0x9F,0xF5,0xF0,0xEA,0x9E,0x42,0xF0,0xE9,0x9D,0x42,0xF0,0xEC,0x64,0x80,0xC8,0x64,0x80,0x98,0x45,0xF0,0x22};


			byte[] DataMessageWV1={0x90,0x7F,0x93,0xE4,0xF0,0xA3,0xF0,0xA3,0x74,0xCC,0xF0,0xA3,0xE4,0xF0,0x90,0x7F,0x9C,0x74,0xFF,0xF0,0xA3,0xE4,0xF0,0xA3,0x74,0x13,0xF0,0x90,0x7F,0x98,0x74,0x02,0xF0,0xE4,0xF5,0x08,0xF5,0x09,0xAE,0x08,0xAF,0x09,0xE4,0xFC,0xFD,0x7B,0x9E,0x7A,0x9C,0xF9,0xF8,0xD3,0x31,0x4E,0x40,0x0A,0x05,0x09,0xE5,0x09,0x70,0xE8,0x05,0x08,0x80,0xE4,0xE4,0xF5,0x0C,0xF5,0x0D,0x90,0x7F,0xA5,0x74,0x80,0xF0,0xA3,0x74,0xA2,0xF0,0x90,0x7F,0xA5,0xE0,0x30,0xE0,0xF9,0x90,0x7F,0xA6,0xE4,0xF0,0x90,0x7F,0xA5,0xE0,0x30,0xE0,0xF9,0x90,0x7F,0xA6,0xE4,0xF0,0x90,0x7F,0xA5,0xE0,0x30,0xE0,0xF9,0x90,0x7F,0xA5,0x74,0x80,0xF0,0xA3,0x74,0xA3,0xF0,0x90,0x7F,0xA5,0xE0,0x30,0xE0,0xF9,0x90,0x7F,0xA6,0xE0,0x75,0x0A,0x00,0xF5,0x0B,0xE4,0xF5,0x08,0xF5,0x09,0x90,0x7F,0xA5,0xE0,0x30,0xE0,0xF9,0x90,0x7F,0xA5,0xE0,0x20,0xE1,0x27,0x90,0x7F,0x98,0x74,0x01,0xF0,0xE4,0xF5,0x08,0xF5,0x09,0xAE,0x08,0xAF,0x09,0xE4,0xFC,0xFD,0x7B,0x9E,0x7A,0x9C,0xF9,0xF8,0xD3,0x31,0x4E,0x40,0x0A,0x05,0x09,0xE5,0x09,0x70,0xE8,0x05,0x08,0x80,0xE4,0x90,0x7F,0xA6,0xE0,0x85,0x0D,0x82,0x85,0x0C,0x83,0xF0,0x05,0x0D,0xE5,0x0D,0x70,0x02,0x05,0x0C,0x05,0x09,0xE5,0x09,0x70,0x02,0x05,0x08,0xC3,0x94,0xFE,0xE5,0x08,0x94,0x0F,0x40,0xA7,0x90,0x7F,0xA5,0xE0,0x30,0xE0,0xF9,0x90,0x7F,0xA5,0x74,0x20,0xF0,0xA3,0xE0,0x85,0x0D,0x82,0x85,0x0C,0x83,0xF0,0x05,0x0D,0xE5,0x0D,0x70,0x02,0x05,0x0C,0x90,0x7F,0xA5,0xE0,0x30,0xE0,0xF9,0x90,0x7F,0xA5,0x74,0x40,0xF0,0xA3,0xE0,0x85,0x0D,0x82,0x85,0x0C,0x83,0xF0,0x90,0x7F,0x98,0x74,0x10,0xF0,0xE4,0xF5,0x08,0xF5,0x09,0xAE,0x08,0xAF,0x09,0xE4,0xFC,0xFD,0x7B,0x9E,0x7A,0x9C,0xF9,0xF8,0xD3,0x31,0x4E,0x40,0x0A,0x05,0x09,0xE5,0x09,0x70,0xE8,0x05,0x08,0x80,0xE4,0x90,0x7F,0x98,0xE4,0xF0,0x80,0xFE};
			byte[] DataMessageWV2={0x90,0x7F,0x93,0xE4,0xF0,0xA3,0xF0,0xA3,0x74,0xCC,0xF0,0xA3,0xE4,0xF0,0x90,0x7F,0x9C,0x74,0xFF,0xF0,0xA3,0xE4,0xF0,0xA3,0x74,0x13,0xF0,0x90,0x7F,0x98,0x74,0x02,0xF0,0xE4,0xF5,0x08,0xF5,0x09,0xAE,0x08,0xAF,0x09,0xE4,0xFC,0xFD,0x7B,0x9E,0x7A,0x9C,0xF9,0xF8,0xD3,0x31,0x4E,0x40,0x0A,0x05,0x09,0xE5,0x09,0x70,0xE8,0x05,0x08,0x80,0xE4,0xE4,0xF5,0x0C,0xF5,0x0D,0x90,0xE6,0x78,0x74,0x80,0xF0,0xA3,0x74,0xA2,0xF0,0x90,0xE6,0x78,0xE0,0x30,0xE0,0xF9,0x90,0xE6,0x79,0xE4,0xF0,0x90,0xE6,0x78,0xE0,0x30,0xE0,0xF9,0x90,0xE6,0x79,0xE4,0xF0,0x90,0xE6,0x78,0xE0,0x30,0xE0,0xF9,0x90,0xE6,0x78,0x74,0x80,0xF0,0xA3,0x74,0xA3,0xF0,0x90,0xE6,0x78,0xE0,0x30,0xE0,0xF9,0x90,0xE6,0x79,0xE0,0x75,0x0A,0x00,0xF5,0x0B,0xE4,0xF5,0x08,0xF5,0x09,0x90,0xE6,0x78,0xE0,0x30,0xE0,0xF9,0x90,0xE6,0x78,0xE0,0x20,0xE1,0x27,0x90,0x7F,0x98,0x74,0x01,0xF0,0xE4,0xF5,0x08,0xF5,0x09,0xAE,0x08,0xAF,0x09,0xE4,0xFC,0xFD,0x7B,0x9E,0x7A,0x9C,0xF9,0xF8,0xD3,0x31,0x4E,0x40,0x0A,0x05,0x09,0xE5,0x09,0x70,0xE8,0x05,0x08,0x80,0xE4,0x90,0xE6,0x79,0xE0,0x85,0x0D,0x82,0x85,0x0C,0x83,0xF0,0x05,0x0D,0xE5,0x0D,0x70,0x02,0x05,0x0C,0x05,0x09,0xE5,0x09,0x70,0x02,0x05,0x08,0xC3,0x94,0xFE,0xE5,0x08,0x94,0x0F,0x40,0xA7,0x90,0xE6,0x78,0xE0,0x30,0xE0,0xF9,0x90,0xE6,0x78,0x74,0x20,0xF0,0xA3,0xE0,0x85,0x0D,0x82,0x85,0x0C,0x83,0xF0,0x05,0x0D,0xE5,0x0D,0x70,0x02,0x05,0x0C,0x90,0xE6,0x78,0xE0,0x30,0xE0,0xF9,0x90,0xE6,0x78,0x74,0x40,0xF0,0xA3,0xE0,0x85,0x0D,0x82,0x85,0x0C,0x83,0xF0,0x90,0x7F,0x98,0x74,0x10,0xF0,0xE4,0xF5,0x08,0xF5,0x09,0xAE,0x08,0xAF,0x09,0xE4,0xFC,0xFD,0x7B,0x9E,0x7A,0x9C,0xF9,0xF8,0xD3,0x31,0x4E,0x40,0x0A,0x05,0x09,0xE5,0x09,0x70,0xE8,0x05,0x08,0x80,0xE4,0x90,0x7F,0x98,0xE4,0xF0,0x80,0xFE};


			// Cleared first so that, without a matching card, every later access fails.
			OK=false;

			switch (GetUSBCardInfo())
			{
				case 0:
					// Returns before any write when no card matched.
					Info="A. Muster und B. Beispiel\nHochschule Beispielstadt\nKeine USB-Messkarte"; MessageBox.Show(Info,caption,MessageBoxButtons.OK,MessageBoxIcon.Information);
					return 0;
				case 1: 
					CardType = 1;
					Info="A. Muster und B. Beispiel\nHochschule Beispielstadt\nUSB-Messkarte 1.1";
					ResetRegister=0x7F92;
					// Writes 1 to the reset register, then the card-specific table of 330 bytes at
					// address 4100.
					OK=WriteRegister(ResetRegister,1);
					if (OK) OK=WriteByteArray(4100,DataMessageWV1,330);


					break;

				case 2:						
					CardType = 2;
					Info="A. Muster und B. Beispiel\nHochschule Beispielstadt\nUSB-Messkarte 2.0"; 
					ResetRegister=0xE600;
					OK=WriteRegister(ResetRegister,1);
					if (OK) OK=WriteByteArray(4100,DataMessageWV2,330);

					break;
			}
			MessageBox.Show(Info,caption,MessageBoxButtons.OK,MessageBoxIcon.Information);	
			
			// ARRAY_HIGH_ADDR
			if (OK) OK=WriteByteArray(0,ArrayHighAdress,3);
			// CONTROL
			if (OK) OK=WriteByteArray(4096+300+34,DataMessagePart1,22);
			// Starts right where the 22 bytes written at 4430 end: 4096 + 300 + 22 + 34 = 4452.
			if (OK) OK=WriteByteArray(4096+300+22+34,DataControl,12);

            
            // Microcontroller on reset

            if (OK) OK=WriteRegister(ResetRegister,0);

			// Holds the reset register at 0 for 1200 ms before it is set back to 1; the default
			// settings are sent only after that.
			Thread.Sleep(1200);
			
			if (OK) OK=WriteRegister(ResetRegister,1);
			
			// Set Default values
			if(OK) OK=SetDigitalOut_Byte(0x00);
			// Defaults: outputs low, mode Ready, both analog outputs 0, channel 0 bip_800mV and
			// channels 1–7 bip_4V, which also fills KanalINABereich and BereichBuffer for
			// RealtimeData.
			if (OK) OK=SetMode(TMode.Ready);
			if (OK) OK=SetAnalogOut1(0);
			if (OK) OK=SetAnalogOut2(0);
			if (OK) OK=SetKanalINABereich(TRangeINA.bip_800mV);
			if (OK) OK=SetKanalBereich(TRange.bip_4V,1);
			if (OK) OK=SetKanalBereich(TRange.bip_4V,2);
			if (OK) OK=SetKanalBereich(TRange.bip_4V,3);
			if (OK) OK=SetKanalBereich(TRange.bip_4V,4);
			if (OK) OK=SetKanalBereich(TRange.bip_4V,5);
			if (OK) OK=SetKanalBereich(TRange.bip_4V,6);
			if (OK) OK=SetKanalBereich(TRange.bip_4V,7);

			// Final write of 0 to the reset register, followed by a 100 ms wait before returning.
			if (OK) OK=WriteRegister(ResetRegister,0);

			Thread.Sleep(100);
			
			// Any failed step turns the result into 0, even when a card was found.
			if (!OK) CardType=0;
			return CardType;
		}
	}
}
