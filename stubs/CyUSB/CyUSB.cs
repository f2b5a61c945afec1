// Stand-in for Cypress's CyUSB.NET library and for the measurement card on the USB.
// It holds only what CUSBKarte.cs calls. The card is 64 KiB of RAM (CyUSBDevice.Ram) that the
// vendor request 0xA0 writes and reads as the EZ-USB's loader does; the firmware put there is not run.
// Which card is plugged in is the environment variable CYUSB_CARD, VID:PID in hex ("0547:2131" card 1.1,
// "04B4:8613" card 2.0); unset or empty, no device is listed.
using System;
using System.Globalization;

namespace CyUSB
{
	public static class CyConst
	{
		public const byte DEVICES_CYUSB = 1;
		public const byte TGT_DEVICE = 0x00;
		public const byte REQ_VENDOR = 0x40;
		public const byte DIR_TO_DEVICE = 0x00;
		public const byte DIR_FROM_DEVICE = 0x80;
	}

	public struct USB_DEVICE_DESCRIPTOR
	{
		public ushort idVendor;
		public ushort idProduct;
	}

	public class USBDevice
	{
	}

	public class USBDeviceList
	{
		USBDevice Geraet;

		public USBDeviceList(byte DeviceMask)
		{
			string Karte = Environment.GetEnvironmentVariable("CYUSB_CARD");
			if (!string.IsNullOrEmpty(Karte))
			{
				string[] Teile = Karte.Split(':');
				Geraet = new CyUSBDevice(ushort.Parse(Teile[0], NumberStyles.HexNumber), ushort.Parse(Teile[1], NumberStyles.HexNumber));
			}
		}

		public USBDevice this[int Index]
		{
			get { return Index == 0 ? Geraet : null; }
		}
	}

	public class CyUSBDevice : USBDevice
	{
		public static byte[] Ram = new byte[0x10000];

		ushort VendorID;
		ushort ProductID;

		internal CyUSBDevice(ushort VendorID, ushort ProductID)
		{
			this.VendorID = VendorID;
			this.ProductID = ProductID;
			ControlEndPt = new CyControlEndPoint();
		}

		public CyControlEndPoint ControlEndPt { get; private set; }

		public void GetDeviceDescriptor(ref USB_DEVICE_DESCRIPTOR Descriptor)
		{
			Descriptor.idVendor = VendorID;
			Descriptor.idProduct = ProductID;
		}
	}

	public class CyControlEndPoint
	{
		public byte Target { get; set; }
		public byte ReqType { get; set; }
		public byte Direction { get; set; }
		public byte ReqCode { get; set; }
		public ushort Value { get; set; }
		public ushort Index { get; set; }

		public bool XferData(ref byte[] buf, ref int len)
		{
			if (ReqCode != 0xA0) return false;

			if (Direction == CyConst.DIR_TO_DEVICE) Array.Copy(buf, 0, CyUSBDevice.Ram, Value, len);
			else Array.Copy(CyUSBDevice.Ram, Value, buf, 0, len);
			return true;
		}
	}
}
