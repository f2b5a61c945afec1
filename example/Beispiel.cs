/*
 * Drives the card once. Init gives the card type, and 0 (no card) ends the program with exit code
 * 1. Then the ranges, outputs and input byte are set or read, and realtime mode starts. Finally
 * the type, the inputs and every channel value are printed, and a failed read also exits with 1.
 */
using System;
using USBKarteLib;

namespace Beispiel
{
	class Beispiel
	{
		[STAThread]
		static int Main()
		{
			CUSBKarte Karte = new CUSBKarte();

			int CardType = Karte.Init();
			if (CardType == 0)
			{
				Console.WriteLine("Keine USB-Messkarte gefunden.");
				return 1;
			}

			// Messbereiche: Strommesser, dann die Kanaele 1 bis 3
			Karte.SetKanalINABereich(CUSBKarte.TRangeINA.bip_200mV);
			Karte.SetKanalBereich(CUSBKarte.TRange.bip_2V, 1);
			Karte.SetKanalBereich(CUSBKarte.TRange.unip_4V, 2);
			Karte.SetKanalBereich(CUSBKarte.TRange.off, 3);

			// Ausgaben
			Karte.SetDigitalOut_Byte(0x0F);
			Karte.SetDigitalOut_Port(7, true);
			// The analog outputs take 12 bits, so 0x800 is half scale and 0xFFF is the largest
			// value accepted.
			Karte.SetAnalogOut1(0x800);
			Karte.SetAnalogOut2(0xFFF);

			byte DigitalIn;
			Karte.GetDigitalIn_Byte(out DigitalIn);

			Karte.SetMode(CUSBKarte.TMode.StartRealtime);

			float[] Werte;
			if (!Karte.RealtimeData(out Werte))
			{
				Console.WriteLine("Messwerte nicht lesbar.");
				return 1;
			}

			Console.WriteLine("Kartentyp: " + CardType);
			Console.WriteLine("Digitale Eingaenge: 0x" + DigitalIn.ToString("X2"));
			for (int i = 0; i < Werte.Length; i++)
				Console.WriteLine("Kanal " + i + ": " + Werte[i]);
			return 0;
		}
	}
}
