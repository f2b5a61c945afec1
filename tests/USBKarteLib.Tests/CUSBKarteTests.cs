/*
 * Tests CUSBKarte by reading and planting bytes in the card's RAM, with CYUSB_CARD choosing which
 * card is listed. Before each test the constructor fills the RAM with 0xAA and selects card 2.0.
 * Each test then calls the library and checks the bytes written at fixed addresses, or the values
 * derived from planted bytes. Every Init call goes through InitMitOK so that its message box gets
 * closed.
 */
using System;
using System.Windows.Forms;
using CyUSB;
using Xunit;

// The tests share the card's RAM and the environment: they run one after the other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace USBKarteLib.Tests
{
	public class CUSBKarteTests
	{
		/// <summary>
		/// This is the same static array the card writes to, not a copy, so assertions see the
		/// library's writes directly.
		/// </summary>
		byte[] Ram = CyUSBDevice.Ram;

		public CUSBKarteTests()
		{
			// Any byte still 0xAA was never written, which is how the tests detect writes that
			// stopped early or were refused.
			for (int i = 0; i < Ram.Length; i++) Ram[i] = 0xAA;
			Environment.SetEnvironmentVariable("CYUSB_CARD", "04B4:8613");
		}

		// Init shows a modal MessageBox: a timer closes it as a user would.
		static int InitMitOK(CUSBKarte Karte)
		{
			// This Windows Forms timer ticks every 100 ms on this thread while Init's modal loop
			// runs, and each tick closes the first open form, if there is one.
			Timer Zeitgeber = new Timer();
			Zeitgeber.Interval = 100;
			Zeitgeber.Tick += (s, e) => { if (Application.OpenForms.Count > 0) Application.OpenForms[0].Close(); };
			Zeitgeber.Start();
			int Typ = Karte.Init();
			// Stops the ticks once Init has returned.
			Zeitgeber.Dispose();
			return Typ;
		}

		static CUSBKarte NeueKarte()
		{
			CUSBKarte Karte = new CUSBKarte();
			// Type 2 follows from the constructor's 04B4:8613.
			Assert.Equal(2, InitMitOK(Karte));
			return Karte;
		}

		byte[] Bytes(int Adresse, int Anzahl)
		{
			byte[] Wert = new byte[Anzahl];
			Array.Copy(Ram, Adresse, Wert, 0, Anzahl);
			return Wert;
		}

		[Theory]
		[InlineData("0547:2131", 1)]
		[InlineData("04B4:8613", 2)]
		[InlineData("", 0)]
		[InlineData("04B4:1004", 0)]
		public void GetUSBCardInfo_erkennt_die_Karte(string Karte, int Typ)
		{
			// An empty value lists no device, and 04B4:1004 is listed but matches neither card, so
			// both give 0.
			Environment.SetEnvironmentVariable("CYUSB_CARD", Karte);
			Assert.Equal(Typ, new CUSBKarte().GetUSBCardInfo());
		}

		[Theory]
		[InlineData("0547:2131", 1, 0x7F)]
		[InlineData("04B4:8613", 2, 0xE6)]
		public void Init_laedt_die_Firmware_und_setzt_die_Vorgaben(string Karte, int Typ, byte Kennbyte)
		{
			Environment.SetEnvironmentVariable("CYUSB_CARD", Karte);
			Assert.Equal(Typ, InitMitOK(new CUSBKarte()));

			// 330 bytes of firmware from 0x1004, DataMessagePart1 from 0x114E, DataControl from 0x1164 to 0x116F
			Assert.Equal(new byte[] { 0x90, 0x7F, 0x93 }, Bytes(0x1004, 3));
			// The byte at firmware offset 72 differs between the two card types, which shows that
			// each type gets its own image.
			Assert.Equal(Kennbyte, Ram[0x1004 + 72]);
			Assert.Equal(new byte[] { 0x80, 0xFE, 0xEB, 0x9F }, Bytes(0x1004 + 328, 4));
			Assert.Equal(new byte[] { 0x45, 0xF0, 0x22, 0x78, 0x7F }, Bytes(0x1161, 5));
			// 0x1170 keeps the filler, so nothing is written past 0x116F.
			Assert.Equal(new byte[] { 0x10, 0x04, 0xAA }, Bytes(0x116E, 3));
			// Address 0 ends with 0x11 0x64, the high and low bytes of DataControl's start address
			// 0x1164.
			Assert.Equal(new byte[] { 0x02, 0x11, 0x64 }, Bytes(0, 3));

			Assert.Equal(0xFF, Ram[0x7F6]);
			// After Init, 0x7ED holds 0 and 0x7EE to 0x7F5 hold 0x58 to 0x5F, one byte per
			// channel. The low three bits of each byte equal its channel number.
			Assert.Equal(new byte[] { 0x00, 0x58, 0x59, 0x5A, 0x5B, 0x5C, 0x5D, 0x5E, 0x5F }, Bytes(0x7ED, 9));
		}

		[Fact]
		public void Init_ohne_Karte_gibt_0()
		{
			Environment.SetEnvironmentVariable("CYUSB_CARD", null);
			CUSBKarte Karte = new CUSBKarte();
			Assert.Equal(0, InitMitOK(Karte));
			Assert.False(Karte.WriteRegister(0x1234, 0x5A));
		}

		[Fact]
		public void WriteRegister_schreibt_erst_nach_Init()
		{
			CUSBKarte Karte = new CUSBKarte();
			Assert.False(Karte.WriteRegister(0x1234, 0x5A));
			// A refused write leaves the filler in place.
			Assert.Equal(0xAA, Ram[0x1234]);

			Karte = NeueKarte();
			Assert.True(Karte.WriteRegister(0x1234, 0x5A));
			Assert.Equal(0x5A, Ram[0x1234]);
		}

		[Fact]
		public void SetMode_schreibt_den_Modus_und_prueft_ihn()
		{
			CUSBKarte Karte = NeueKarte();
			Assert.True(Karte.SetMode(CUSBKarte.TMode.StartRealtime));
			Assert.Equal(2, Ram[0x7FA]);

			// Modes 0 and 4 are rejected.
			Assert.False(Karte.SetMode((CUSBKarte.TMode)0));
			Assert.False(Karte.SetMode((CUSBKarte.TMode)4));
		}

		[Fact]
		public void SetDigitalOut_schreibt_das_Komplement_und_behaelt_die_anderen_Ports()
		{
			CUSBKarte Karte = NeueKarte();
			Assert.True(Karte.SetDigitalOut_Byte(0x0F));
			// Outputs are stored inverted: 0x0F becomes 255 − 0x0F = 0xF0.
			Assert.Equal(0xF0, Ram[0x7F6]);

			Assert.True(Karte.SetDigitalOut_Port(7, true));
			// Port 7 adds bit 0x80 to the remembered 0x0F to give 0x8F, and clearing port 0 then
			// gives 0x8E. Each is stored inverted.
			Assert.Equal(255 - 0x8F, Ram[0x7F6]);
			Assert.True(Karte.SetDigitalOut_Port(0, false));
			Assert.Equal(255 - 0x8E, Ram[0x7F6]);

			Assert.False(Karte.SetDigitalOut_Port(8, true));
		}

		[Fact]
		public void GetDigitalIn_liest_Byte_und_Ports()
		{
			CUSBKarte Karte = NeueKarte();
			Ram[0x7F7] = 0xA5;

			byte Wert;
			Assert.True(Karte.GetDigitalIn_Byte(out Wert));
			// Inputs are read without inversion. 0xA5 has bit 0 set and bit 1 clear.
			Assert.Equal(0xA5, Wert);

			bool Port;
			Assert.True(Karte.GetDigitalIn_Port(0, out Port));
			Assert.True(Port);
			Assert.True(Karte.GetDigitalIn_Port(1, out Port));
			Assert.False(Port);
		}

		[Fact]
		public void SetAnalogOut_schreibt_Wert_und_Kanal()
		{
			CUSBKarte Karte = NeueKarte();
			Assert.True(Karte.SetAnalogOut1(0xABC));
			// 0xABC is split high byte first into 0x0A and 0xBC, followed by 0xF0 for output 1 or
			// 0xF1 for output 2.
			Assert.Equal(new byte[] { 0x0A, 0xBC, 0xF0 }, Bytes(0x7F8, 3));
			Assert.True(Karte.SetAnalogOut2(0x123));
			Assert.Equal(new byte[] { 0x01, 0x23, 0xF1 }, Bytes(0x7F8, 3));

			Assert.False(Karte.SetAnalogOut1(0x1000));
			Assert.False(Karte.SetAnalogOut2(0x1000));
		}

		[Fact]
		public void SetBereich_schreibt_Steuerbyte_und_Verstaerkung()
		{
			CUSBKarte Karte = NeueKarte();
			Assert.True(Karte.SetKanalINABereich(CUSBKarte.TRangeINA.bip_25mV));
			// The current meter's range puts 0x02 at 0x7ED and 0x48 at 0x7EE, and channel 3 at
			// unip_4V gives 0x53 at 0x7F1.
			Assert.Equal(new byte[] { 0x02, 0x48 }, Bytes(0x7ED, 2));

			Assert.True(Karte.SetKanalBereich(CUSBKarte.TRange.unip_4V, 3));
			Assert.Equal(0x53, Ram[0x7F1]);

			// Only channels 1 to 7 are accepted.
			Assert.False(Karte.SetKanalBereich(CUSBKarte.TRange.bip_2V, 0));
			Assert.False(Karte.SetKanalBereich(CUSBKarte.TRange.bip_2V, 8));
		}

		[Fact]
		public void RealtimeData_rechnet_die_Kanaele_um()
		{
			CUSBKarte Karte = NeueKarte();
			Assert.True(Karte.SetKanalBereich(CUSBKarte.TRange.unip_2V, 2));
			Assert.True(Karte.SetKanalBereich(CUSBKarte.TRange.off, 3));
			// Each value is planted high byte first from 0x80B. 0xFFF6 reads as signed −10, which
			// is doubled to −20. Channel 2 at unip_2V halves 100 to 50, and channel 3 switched off
			// gives 0 whatever its raw 7.
			ushort[] Werte = { 1000, 0xFFF6, 100, 7, 1, 2, 3, 4 };
			for (int i = 0; i < 8; i++)
			{
				Ram[0x80B + 2 * i] = (byte)(Werte[i] / 256);
				Ram[0x80B + 2 * i + 1] = (byte)(Werte[i] % 256);
			}

			float[] Buffer;
			Assert.True(Karte.RealtimeData(out Buffer));
			// channel 0 at bip_800mV divided by 2.5, the others at bip_4V doubled
			Assert.Equal(new float[] { 400, -20, 50, 0, 2, 4, 6, 8 }, Buffer);
		}
	}
}
