using KIWIMonitor.StationElements;
using KIWIMonitor.Utility;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using static System.Net.Mime.MediaTypeNames;

namespace KIWIMonitor.Modbus {
	public class Modbus {
		
		/// <summary>
		/// This port is stored by SetSerial and ResetSerial, but the send methods use
		/// PortItem.serialport instead.
		/// </summary>
		private SerialPort SerialPortActive_;

		//! Мьютекс(семафор) режима монопольного доступа к линии
		private AutoResetEvent MutexIOMb_ = new AutoResetEvent(true);
		//! Число посланных запросов
		public uint counterSend = 0;
		//! Число правильных ответов
		public uint counterSucc = 0;
		//! Число неправильных ответов
		public uint counterErr = 0;
		private MB_Functions MbFuncReq = MB_Functions.MB_NOT_A_FUNCTION;
		//! Сколько должно быть байт ответов на запрос
		private int MbCount = 0;
		private int AddrMMReq = 0;

		/// <summary>
		/// Declared but unused in this class.
		/// </summary>
		private delegate bool delThread(uint addrMm, MB_Functions mB_Functions, byte[] buf, uint count);

		#region cfg_port

		public Modbus() {
			
		}

		/// <summary>
		/// A null argument leaves the current port in place.
		/// </summary>
		public void SetSerial(SerialPort serialPortActive) {
			if(serialPortActive != null)
			{
				SerialPortActive_ = serialPortActive;
			}
		}

		public void ResetSerial()
		{
			if(SerialPortActive_ != null)
			{
				// The reference is cleared only when the port was open. A closed port stays
				// assigned.
				if(SerialPortActive_.IsOpen) {
					SerialPortActive_.Close();
					SerialPortActive_ = null;
				}
			}
		}

		public void Dispose() {
			
			MutexIOMb_.Dispose();
		}

		#endregion

		/// <summary>
		/// Открытие порта
		/// </summary>
		/// <param name="serialPort">сом порт</param>
		/// <param name="addrMb">адрес устройства</param>
		/// <returns></returns>
		public bool OpenComPort(ref SerialPort serialPort, string portName, uint addrMb, int baudrate) {
			try
			{
				// The passed port must already be configured; portName, addrMb and baudrate are
				// not applied.
				serialPort.Open();

				if(serialPort.IsOpen) return true;//!Открылся
			}
			catch(Exception)
			{
				#pragma warning disable CA1031
			}
			return false;
		}

		public byte[] CloseFile(DeviceItem dev, PortItem port, ushort addrMb, byte id) {
			// The function-65 subfunction that closes a file by its id.
			ushort subFunction = 0x22;
			byte[] val = new byte[1];
			val[0] = id;
			return SendRequest_fun65(dev,port, addrMb, MB_Functions.MB_USER_FUNCTION_65,
						   subFunction, val.Length, val);
		}

		#region Oscill
		/// <summary>
		/// Открыть файл
		/// </summary>
		/// <param name="dev"></param>
		/// <param name="port"></param>
		/// <param name="addrMb"></param>
		/// <param name="pathFile"></param>
		/// <param name="typeOpen"></param>
		/// <returns></returns>
		public byte[] OpenFile(DeviceItem dev, PortItem port, uint addrMb,string pathFile, byte typeOpen) {

			ushort subFunction = 0x1F;
			// The path is encoded as ASCII, so non-ASCII characters become '?'.
			byte[] bytePath = Encoding.ASCII.GetBytes(pathFile);
			// The payload is the open-mode byte, the path bytes and a terminating zero byte.
			byte[] val = new byte[1 + bytePath.Length + 1];
			val[0] =typeOpen;
			Array.Copy(bytePath, 0, val, 1, bytePath.Length);
			val[val.Length-1] =0;

			return SendRequest_fun65(dev,port, addrMb, MB_Functions.MB_USER_FUNCTION_65, subFunction, val.Length, val);
		}

		/// <summary>
		/// Возвращает часть (64 или 16 байта в зависим от КЗ) файла по его имени, смещению и длине.
		/// В случае открытия файла на запись(TWRITE или TRWRITE)
		/// этот же запрос используется для записи блока данных в файл.
		/// Байт длины(len) равен 0 для записи блока данных, значит, ответ на запрос не содержит блока данных.
		/// Максимальная длина блока равна 16 байт для БЭРЗ или  64 байта для терминала Сирена
		/// </summary>
		/// <param name="dev"></param>
		/// <param name="port"></param>
		/// <param name="addrMb"></param>
		/// <param name="id"></param>
		/// <param name="offset"></param>
		/// <param name="lenghtData"></param>
		/// <returns></returns>
		public byte[] GetBlockFile(DeviceItem dev, PortItem port, uint addrMb, byte id, int offset,byte lenghtData) {

			ushort subFunction = 0x21;
			byte[] val = new byte[6];

			val[0] =id;
			// The offset fills val[1..4], which assumes GetByte returns 4 bytes for an int.
			byte[] offsetByte = ModbusConverter.GetByte(offset);
			Array.Copy(offsetByte, 0, val, 1, offsetByte.Length);

			val[5]=lenghtData;
			return SendRequest_fun65(dev,port, addrMb, MB_Functions.MB_USER_FUNCTION_65,
						   subFunction, val.Length, val);
		}

		/// <summary>
		/// Кол-во  осциллограм
		/// </summary>
		/// <param name="dev"></param>
		/// <param name="port"></param>
		/// <param name="addrMb"></param>
		/// <returns></returns>
		public byte[] GetOscCount(DeviceItem dev, PortItem port, uint addrMb) {
			ushort subFunction = 0x17;
			byte[] val = new byte[1];
			val[0] = 4;
			return SendRequest_fun65(dev,port, addrMb, MB_Functions.MB_USER_FUNCTION_65,
						   subFunction,1, val);
		}

		/// <summary>
		/// Вернуть имя N-ой осциллограммы, 10 осцил за раз и её размер, найденные в Oscill/Oscill.dld /списке досупных файлов / Можно поиграться, сначала попробовать 1-о байтное смещение.
		/// </summary>
		/// <param name="dev"></param>
		/// <param name="port"></param>
		/// <param name="addrMb"></param>
		/// <param name="N"></param>
		/// <returns></returns>
		public byte[] GetNOscInfo(DeviceItem dev, PortItem port, uint addrMb, short N) {
            //7 byte request

            ushort subFunction = 0x16;
			byte[] request = new byte[4];
			request[0] = 0x00;
			request[1] = 0x00;
			//Сколько файлов получить
			request[2] = (byte)(N >> 8);
			request[3] = (byte)(N & 0x00FF);
			return SendRequest_fun65(dev,port, addrMb, MB_Functions.MB_USER_FUNCTION_65,
						   subFunction, 4, request);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="dev"></param>
		/// <param name="port"></param>
		/// <param name="addrMb"></param>
		/// <param name="count"></param>
		/// <param name="idxBaseOscil"></param>
		/// <param name="isNewVer"></param>
		/// <returns></returns>
		public ObservableCollection<Osc> GetOscillsList(DeviceItem dev, PortItem port, uint addrMb, ushort count, ushort idxBaseOscil, bool isNewVer = false) {
			ObservableCollection<Osc> ocs = new ObservableCollection<Osc>();
			//7 byte request

			ushort subFunction = 0x16;
			ushort cur = 0;

			while(count > cur) {
				///<summary>Расчет индекса осциллограм</summary>
				ushort idx =(ushort)( idxBaseOscil + cur);
				///<summary>Расчет количества (10 шт) или остаток от 10 шт</summary>
				ushort num = (ushort)( count - cur < 10 ? count - cur : 10);

                byte[] idxBytes = ModbusConverter.GetByte(idx);
				byte[] numBytes= ModbusConverter.GetByte(num);

                byte[] request = new byte[]{ idxBytes[0],
											 idxBytes[1],//индекс с которого запросить список осц файлов
											 numBytes[0],//count  -  число осц файлов
											 numBytes[1]};//count
				
				byte[] response = SendRequest_fun65(dev,port, addrMb, MB_Functions.MB_USER_FUNCTION_65,subFunction, request.Length, request);
						   
				// Any failed block discards everything collected so far and returns null.
				if(response == null  || response.Length == 0) return null;

				///<summary>Если прислали запрошенное кол-во осил или столько много сколько есть</summary>
				for (int i = 0; i < (response.Length / 21); i++) { cur++; ocs.Add(new Osc(response, i * 21)); }
			}

			return ocs;
		}
		#endregion

		#region GenerationRequest

		#region GenerateRequestManual

		/// <summary>
		/// 
		/// </summary>
		/// <param name="addrMb"></param>
		/// <param name="manualRequest"></param>
		/// <returns></returns>
		public byte[] GenerateRequestManual(uint addrMb, string manualRequest)
		{
			// The RTU frame is the address byte, one byte per two hex digits and 2 CRC bytes. For
			// example, "0300010002" gives 5 + 1 + 2 = 8. An odd trailing digit is ignored.
			int lenManReq = (manualRequest.Length / 2 + 1 + 2);
			byte[] _adu = new byte[lenManReq];
			int n = 0;

			_adu[n++] = (byte)addrMb;

			int catLen = manualRequest.Length;
			string[] hexPairs = new string[(int)Math.Round((float)(catLen / 2))];
			ushort[] res = new ushort[(int)Math.Round((float)(catLen / 2))];

			for(int i = 0; i < catLen / 2; i++)
			{
                hexPairs[i] = manualRequest.Substring(i * 2, 2);
                // Each pair is parsed as hex, so a non-hex character throws FormatException to the
                // caller.
                res[i] = System.UInt16.Parse(hexPairs[i], NumberStyles.HexNumber);
                _adu[n++] = (byte)(res[i] & 0xFF);
			}
			MbCount = ManualReplyLength(res);

			
			var crc = new Crc();
			ushort crcadu = crc.crc16(_adu, (uint)n);
			_adu[n++] = (byte)(crcadu & 0x00FF);
			_adu[n++] = (byte)((crcadu & 0xFF00) >> 8);

			return _adu;
		}
		#endregion

		/// <summary>
		/// Expected RTU reply length of a manual request (function, register, count or value): a
		/// read returns its data, a write echoes 8 bytes.
		/// </summary>
		private static int ManualReplyLength(ushort[] req)
		{
			int cnt = req.Length >= 5 ? (req[3] << 8) | req[4] : 0;
			switch(req.Length > 0 ? req[0] : 0) {
				case 1: case 2: return (cnt + 7) / 8 + 5;
				case 3: case 4: return cnt * 2 + 5;
				default: return 8;
			}
		}

		#region GenerateRequestManualTCP
		public byte[] GenerateRequestManualTCP(uint addrMb, string manualRequest)
		{
			// The PDU is one byte per hex pair. _adu is filled but not returned; only the header
			// plus _pdu is sent.
			int lenManReq = (manualRequest.Length / 2 + 1);
			byte[] _adu = new byte[lenManReq];
			byte[] _pdu = new byte[lenManReq-1];
			int n = 0;
			int nPdu = 0;

			int catLen = manualRequest.Length;
			string[] hexPairs = new string[(int)Math.Round((float)(catLen / 2))];
			ushort[] res = new ushort[(int)Math.Round((float)(catLen / 2))];

			for(int i = 0; i < catLen / 2; i++)
			{
				hexPairs[i] = manualRequest.Substring(i * 2, 2);
				res[i] = System.UInt16.Parse(hexPairs[i], NumberStyles.HexNumber);
				_adu[n++] = (byte)(res[i] & 0xFF);
				_pdu[nPdu++] = (byte)(res[i] & 0xFF);

			}
			// The TCP reply has the 7-byte header in place of the address and the CRC.
			MbCount = ManualReplyLength(res) + 4;

			var headerTCP = new byte[7];

			//Номер пакета
			headerTCP[0] = (byte)((counterSend) >> 8);
			headerTCP[1] = (byte)((counterSend) & 0x00FF);
			//Протокол Modbus TCP = 0x0000
			headerTCP[2] = (byte)0;
			headerTCP[3] = (byte)0;

			//Длина в байтах, от номера следующей ячейки до конца package
			ushort count = 0;
			count = (ushort)(1 + _pdu.Length);
			headerTCP[4] = (byte)(count >> 8);
			headerTCP[5] = (byte)(count & 0x00FF);

			//Адрес Ведомого устройства
			headerTCP[6] = (byte)addrMb;
			//Объединям
			byte[] _adu1 = new byte[_pdu.Length + headerTCP.Length];
			Array.Copy(headerTCP, 0, _adu1, 0, headerTCP.Length);
			Array.Copy(_pdu, 0, _adu1, headerTCP.Length, _pdu.Length);

			return _adu1;
		}
		#endregion

		#region GenerateRequest

		/// <summary>
		/// <see cref="MbCount"/>
		/// <see cref="MbFuncReq"/>
		/// <see cref="AddrMMReq"/>
		/// </summary>
		/// <param name="addrMb"></param>
		/// <param name="mB_Functions"></param>
		/// <param name="addrMM"></param>
		/// <param name="count"></param>
		/// <param name="val"></param>
		/// <returns></returns>
		public byte[] GenerateRequest(uint addrMb, MB_Functions mB_Functions,
									  ushort addrMM, int count, ushort[] val = null) {
			// The RTU frame is address, function, 4 bytes of address/count or address/value, and a
			// 2-byte CRC, which makes 8. Writing multiple registers adds the byte count and count * 2
			// data bytes.
			int lenBuff =  8 + ((mB_Functions == MB_Functions.MB_WRITE_MULTIPLE_REGISTERS) ? (1 + count*2) : 0);
            // The function-65 frame built below is address, function, 3 bytes and CRC, so 7.
            if (mB_Functions == MB_Functions.MB_USER_FUNCTION_65) lenBuff = 7;
			byte[] _adu = new byte[lenBuff];
			int n;
			

			switch(mB_Functions) {
				case MB_Functions.MB_READ_COILS:
				case MB_Functions.MB_READ_DISCRETE_INPUTS: {
					// Coil and discrete reads return one bit per item, packed into whole bytes.
					// For example, count = 10 gives ceil(1.25) = 2 data bytes plus 5 framing bytes
					// (address, function, byte count, 2 CRC) = 7.
					double rr = (double)count / 8;
					MbCount = (int)Math.Ceiling(rr)+5; //!"+ 5" равняется колему байту + 
				}break;
				case MB_Functions.MB_READ_HOLDING_REGISTERS:
				case MB_Functions.MB_READ_INPUT_REGISTERS: {
					// Each register is 2 bytes. For example, count = 3 gives 6 + 5 = 11 expected
					// reply bytes.
					MbCount = count * 2 + 5;;
				} break;
				case MB_Functions.MB_WRITE_SINGLE_COIL:
				case MB_Functions.MB_WRITE_SINGLE_REGISTER: {
					// A single write reply echoes the 8-byte request.
					MbCount = 8;
				}break; 
				default:{
					MbCount = count * 2 + 5;
				} break;
			}
			
			// A multiple-register write reply echoes address, function, register and count: 8 bytes.
			if(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS == mB_Functions) MbCount = 8;
			
			// These fields are shared state for the next SendRequestToPort. They are not protected
			// by the mutex here, because generation happens after WaitOne.
			MbFuncReq = mB_Functions;
			AddrMMReq = addrMM;
			n = 0;

			#region MbСreateFrame - Тут формируем запрос по modbus 
			_adu[n++] = (byte)addrMb;
			_adu[n++] = (byte)mB_Functions;

			switch(mB_Functions) {

				case MB_Functions.MB_READ_COILS:
				case MB_Functions.MB_READ_DISCRETE_INPUTS: {
					{ //reg
						_adu[n++] = (byte)((addrMM & 0xFF00) >> 8);
						_adu[n++] = (byte)((addrMM & 0x00FF) >> 0);
					}
					{ //cnt
						_adu[n++] = (byte)((count & 0xFF00) >> 8);
						_adu[n++] = (byte)((count & 0x00FF) >> 0);
					}
				} break;
				case MB_Functions.MB_WRITE_SINGLE_COIL:
				case MB_Functions.MB_WRITE_SINGLE_REGISTER: {
					// With no value supplied, the switch is left early, so the CRC is computed
					// only over address and function and the unused buffer bytes stay zero.
					if(val == null) {
						;
						break;
					}
					{ //reg
						_adu[n++] = (byte)((addrMM & 0xFF00) >> 8);
						_adu[n++] = (byte)((addrMM & 0x00FF) >> 0);
					}
					{ //val
						_adu[n++] = (byte)((val[0] & 0xFF00) >> 8);
						_adu[n++] = (byte)((val[0] & 0x00FF) >> 0);
					}
				} break;
				case MB_Functions.MB_WRITE_MULTIPLE_REGISTERS: {
					if(val == null) {
						;
						break;
					}
					{ //reg
						_adu[n++] = (byte)((addrMM & 0xFF00) >> 8);
						_adu[n++] = (byte)((addrMM & 0x00FF) >> 0);
					}
					{ //cnt
						_adu[n++] = (byte)((count & 0xFF00) >> 8);
						_adu[n++] = (byte)((count & 0x00FF) >> 0);
					}
					_adu[n++] = (byte)(count * 2); //byte count
					// val.Length must not exceed count, or the writes run past the buffer sized
					// from count.
					for(int i = 0; i < val.Length; i++) {
						_adu[n++] = (byte)((val[i] & 0xFF00) >> 8);
						_adu[n++] = (byte)((val[i] & 0x00FF) >> 0);
					}
				} break;
				case MB_Functions.MB_READ_HOLDING_REGISTERS:
				case MB_Functions.MB_READ_INPUT_REGISTERS: {
					{ //reg
						_adu[n++] = (byte)((addrMM & 0xFF00) >> 8);
						_adu[n++] = (byte)((addrMM & 0x00FF) >> 0);
					}
					{ //cnt
						_adu[n++] = (byte)((count & 0xFF00) >> 8);
						_adu[n++] = (byte)((count & 0x00FF) >> 0);
					}
				} break;
				case MB_Functions.MB_USER_FUNCTION_65:
				{
					{ //reg 
						// Only the low byte of addrMM is sent for function 65, followed by two
						// zero bytes.
						_adu[n++] = (byte)(addrMM & 0x00FF);
						_adu[n++] = 0; //reg
						_adu[n++] = 0; //cnt
					}
				}break;
			}

			#endregion

			var crc = new Crc();
			ushort crcadu = crc.crc16(_adu, (uint)n);
			// The CRC is appended low byte first, which is the byte order checkResponse expects
			// when it reads it back.
			_adu[n++] = (byte)(crcadu & 0x00FF);
			_adu[n++] = (byte)((crcadu & 0xFF00) >> 8);

			return _adu;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="addrMb"></param>
		/// <param name="mB_Functions"></param>
		/// <param name="addrMM"></param>
		/// <param name="count"></param>
		/// <param name="val"></param>
		/// <returns></returns>
		public byte[] GenerateRequestTCP(uint addrMb, MB_Functions mB_Functions,
									  ushort addrMM, int count, ushort[] val = null) {
			// The same RTU-sized buffer is built here first, and a PDU that is 3 bytes shorter
			// than it (no address, no CRC) is taken from it.
			int lenBuff = 8 + ((mB_Functions == MB_Functions.MB_WRITE_MULTIPLE_REGISTERS) ? (1 + count*2) : 0);
            if (mB_Functions == MB_Functions.MB_USER_FUNCTION_65) lenBuff = 7;
			byte[] _adu = new byte[lenBuff];
			byte[] _pdu = new byte[lenBuff-3];
			int n;
			int nPdu;

			switch (mB_Functions)
			{
				case MB_Functions.MB_READ_COILS:
				case MB_Functions.MB_READ_DISCRETE_INPUTS:
					{
						double rr = (double)count / 8;
						// TCP replies replace the RTU address and CRC with the 7-byte MBAP header.
						// That is 4 bytes more than the 5 RTU framing bytes, so +9 replaces +5 and
						// the inline "+ 5" note no longer matches.
						MbCount = (int)Math.Ceiling(rr) + 9; //!"+ 5" равняется колему байту + 
					}
					break;
				case MB_Functions.MB_READ_HOLDING_REGISTERS:
				case MB_Functions.MB_READ_INPUT_REGISTERS:
					{
						MbCount = count * 2 + 9; ;
					}
					break;
				default:
					{
						MbCount = count * 2 + 9; ;
					}
					break;
			}

			// A write reply is the 5 echoed PDU bytes (function, register, value or count) plus the
			// 7-byte header, which gives 12.
			if(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS == mB_Functions || MB_Functions.MB_WRITE_SINGLE_REGISTER == mB_Functions) MbCount = 12;
			if(MB_Functions.MB_WRITE_SINGLE_COIL == mB_Functions) MbCount = 12;
			MbFuncReq = mB_Functions;
			AddrMMReq = addrMM;
			n = 0;
			nPdu = 0;
			#region MbСreateFrame - Тут формируем запрос по modbus 
			_adu[n++] = (byte)addrMb;
			_adu[n++] = (byte)mB_Functions;
			_pdu[nPdu++] = (byte)mB_Functions;

			switch(mB_Functions) {

				case MB_Functions.MB_READ_COILS:
				case MB_Functions.MB_READ_DISCRETE_INPUTS: {
					{ //reg
						_adu[n++] = (byte)((addrMM & 0xFF00) >> 8);
						_adu[n++] = (byte)((addrMM & 0x00FF) >> 0);
						_pdu[nPdu++] = (byte)((addrMM & 0xFF00) >> 8);
						_pdu[nPdu++] = (byte)((addrMM & 0x00FF) >> 0);
					}
					{ //cnt
						_adu[n++] = (byte)((count & 0xFF00) >> 8);
						_adu[n++] = (byte)((count & 0x00FF) >> 0);
						_pdu[nPdu++] = (byte)((count & 0xFF00) >> 8);
						_pdu[nPdu++] = (byte)((count & 0x00FF) >> 0);
					}
				} break;
				case MB_Functions.MB_WRITE_SINGLE_COIL:
				case MB_Functions.MB_WRITE_SINGLE_REGISTER: {
					if(val == null) {
						;
						break;
					}
					{ //reg
						_adu[n++] = (byte)((addrMM & 0xFF00) >> 8);
						_adu[n++] = (byte)((addrMM & 0x00FF) >> 0);
						_pdu[nPdu++] = (byte)((addrMM & 0xFF00) >> 8);
						_pdu[nPdu++] = (byte)((addrMM & 0x00FF) >> 0);
					}
					{ //val
						_adu[n++] = (byte)((val[0] & 0xFF00) >> 8);
						_adu[n++] = (byte)((val[0] & 0x00FF) >> 0);
						_pdu[nPdu++] = (byte)((val[0] & 0xFF00) >> 8);
						_pdu[nPdu++] = (byte)((val[0] & 0x00FF) >> 0);
					}
				} break;
				case MB_Functions.MB_WRITE_MULTIPLE_REGISTERS: {
					if(val == null) {
						;
						break;
					}
					{ //reg
						_adu[n++] = (byte)((addrMM & 0xFF00) >> 8);
						_adu[n++] = (byte)((addrMM & 0x00FF) >> 0);
						_pdu[nPdu++] = (byte)((addrMM & 0xFF00) >> 8);
						_pdu[nPdu++] = (byte)((addrMM & 0x00FF) >> 0);
					}
					{ //cnt
						_adu[n++] = (byte)((count & 0xFF00) >> 8);
						_adu[n++] = (byte)((count & 0x00FF) >> 0);
						_pdu[nPdu++] = (byte)((count & 0xFF00) >> 8);
						_pdu[nPdu++] = (byte)((count & 0x00FF) >> 0);
					}
					_adu[n++] = (byte)(count * 2); //byte count
					_pdu[nPdu++] = (byte)(count * 2);
					for (int i=0;i<val.Length;i++)  {
						_adu[n++] =(byte)((val[i] & 0xFF00) >> 8);
						_adu[n++] = (byte)((val[i] & 0x00FF) >> 0);
						_pdu[nPdu++] = (byte)((val[i] & 0xFF00) >> 8);
						_pdu[nPdu++] = (byte)((val[i] & 0x00FF) >> 0);
					}
				} break;
				case MB_Functions.MB_READ_HOLDING_REGISTERS:
				case MB_Functions.MB_READ_INPUT_REGISTERS: {
					{ //reg
						_adu[n++] = (byte)((addrMM & 0xFF00) >> 8);
						_adu[n++] = (byte)((addrMM & 0x00FF) >> 0);
						_pdu[nPdu++] = (byte)((addrMM & 0xFF00) >> 8);
						_pdu[nPdu++] = (byte)((addrMM & 0x00FF) >> 0);
					}
					{ //cnt
						_adu[n++] = (byte)((count & 0xFF00) >> 8);
						_adu[n++] = (byte)((count & 0x00FF) >> 0);
						_pdu[nPdu++] = (byte)((count & 0xFF00) >> 8);
						_pdu[nPdu++] = (byte)((count & 0x00FF) >> 0);
					}
				} break;
				case MB_Functions.MB_USER_FUNCTION_65:
				{
					{ //reg 
						_adu[n++] = (byte)(addrMM & 0x00FF);
						_adu[n++] = 0; //reg
						_adu[n++] = 0; //cnt
						_pdu[nPdu++] = (byte)(addrMM & 0x00FF);
					}
				}break;
            }
			#endregion

			// This CRC is written only into _adu. The returned TCP frame is built from _pdu and
			// carries no CRC.
			var crc = new Crc();
			ushort crcadu = crc.crc16(_adu, (uint)n);
			_adu[n++] = (byte)(crcadu & 0x00FF);
			_adu[n++] = (byte)((crcadu & 0xFF00) >> 8);

			#region _pdu update

			var headerTCP = new byte[7];

			//Номер пакета
			headerTCP[0] = (byte)((counterSend) >> 8);
			headerTCP[1] = (byte)((counterSend) & 0x00FF);
			//Протокол Modbus TCP = 0x0000
			headerTCP[2] = (byte)0;
			headerTCP[3] = (byte)0;

			//Длина в байтах, от номера следующей ячейки до конца package
			ushort count1 = 0;
			// The MBAP length field counts the unit-id byte plus the PDU. For example, a 5-byte
			// PDU gives 6.
			count1 = (ushort)(1 + _pdu.Length);
			headerTCP[4] = (byte)(count1 >> 8);
			headerTCP[5] = (byte)(count1 & 0x00FF);

			//Адрес Ведомого устройства
			headerTCP[6] = (byte)addrMb;
            //adu
            byte[] _adu1 = new byte[_pdu.Length + headerTCP.Length];
            Array.Copy(headerTCP, 0, _adu1, 0, headerTCP.Length);
            Array.Copy(_pdu, 0, _adu1, headerTCP.Length, _pdu.Length);

            #endregion

            return _adu1;
		}

		/// <summary>
		/// <see cref="MbCount"/>
		/// <see cref="MbFuncReq"/>
		/// <see cref="AddrMMReq"/>
		/// </summary>
		/// <param name="addrMb"></param>
		/// <param name="mB_Functions"></param>
		/// <param name="numSybFunction"></param>
		/// <param name="count"></param>
		/// <param name="val"></param>
		/// <returns></returns>
		public byte[] GenerateRequest_Fun65(uint addrMb, MB_Functions mB_Functions, ushort numSybFunction, int count, byte[] val, bool tcp = false) {
			// The frame is 5 header bytes, count payload bytes and 2 CRC bytes, so 7 + count. val
			// must hold at least count bytes, and count must fit in one byte because it is written
			// as a single length byte.
			int lenBuff = 7 + count;
			byte[] _adu = new byte[lenBuff];
			int n = 0;

			//при желании можно было бы полеченное чсило обернуть в функцию разбора функции 65
			//и таким образом получили возможность отбирать ответы из пришедших.
			
			MbFuncReq = mB_Functions;
			_adu[n++] = (byte)addrMb;
			_adu[n++] = (byte)mB_Functions;
			_adu[n++] = (byte)(numSybFunction & 0xFF);
			// The byte after the subfunction number is always zero, and the length byte that
			// follows is the payload size.
			_adu[n++] = 0;
			_adu[n++] = (byte)count;

			for(int i = 0; i < count; i++) { _adu[n++] = val[i]; }

			// Over TCP the same frame without its CRC follows the MBAP header: packet number,
			// protocol 0 and the length of the unit id and PDU, as in GenerateRequestTCP.
			if(tcp) return new byte[] { (byte)(counterSend >> 8), (byte)counterSend, 0, 0, (byte)(n >> 8), (byte)n }.Concat(_adu.Take(n)).ToArray();

			var crc = new Crc();
			ushort crcadu = crc.crc16(_adu, (uint)n);
			_adu[n++] = (byte)(crcadu & 0x00FF);
			_adu[n++] = (byte)((crcadu & 0xFF00) >> 8);
			return _adu;
		}

		#endregion
		#endregion

		#region Конект для Ethernet

		/// <summary>
		/// Проверка соединения по TCP
		/// </summary>
		/// <param name="tcp"></param>
		/// <returns>Состоание соединения</returns>
		public bool CheckTCPConnect(System.Net.Sockets.TcpClient tcp)
		{
			bool state = true;

			//Проверка блокировки сокетов
            if (tcp.Client.Poll(0, System.Net.Sockets.SelectMode.SelectRead))
            {
                byte[] b = new byte[1];
                try
                {
                    //Чтение бита
                    if (tcp.Client.Receive(b, SocketFlags.Peek) == 0) { state = false; }
                }
                catch (Exception)
                {
                    state = false;
                }
            }

            return state;
		}

		/// <summary>
		/// Подключение по TCP
		/// </summary>
		/// <param name="tcpClient"></param>
		/// <param name="host"></param>
		/// <param name="port"></param>
		/// <param name="timeoutMs"></param>
		/// <returns>сообщается об успешном подключении по протоколу</returns>
		public bool ConnectWithTimeout(ref TcpClient tcpClient, string host, int port, int timeoutMs = 1000)
		{
			//Если аргумент отсутствует или закрыт, создается объект TcpClient;
			if(tcpClient == null || tcpClient.Client == null || !tcpClient.Connected) tcpClient = new TcpClient();

			try
			{
				var connectTask = tcpClient.ConnectAsync(host, port);

				//Завершено ли Task
				if(connectTask.Wait(timeoutMs))
				{
					//Метод сообщает об успешном подключении по протоколу Transmission Control Protocol
					return true;
				}
			}
			catch(Exception)
			{
				tcpClient.Dispose();
				tcpClient = null;
				return false;
			}

			tcpClient.Dispose();
			tcpClient = null;
			return false;
		}
		#endregion

		#region SendRequestTCP

		/// <summary>
		/// Отправка запросов по протоколу Modbus
		/// </summary>
		/// <param name="dev"></param>
		/// <param name="port"></param>
		/// <param name="addrMb"></param> 
		/// <param name="mB_Functions"></param>
		/// <param name="addrMM"></param>
		/// <param name="count"></param>
		/// <param name="val"></param>
		/// <returns></returns>
		public byte[] SendRequestToTCPPort(ref DeviceItem dev, ref PortItem port, uint addrMb, MB_Functions mB_Functions,
									ushort addrMM, int count, ushort[] val = null, bool hasManualRequest = false, string manualRequest = "", byte[] val65 = null)
		{
			if(port.Protocol != "TCP") return null;

			//Метод приостанавливает выполнение текущего потока, до того момента, пока
			//другой поток не вызовет метод Set
			MutexIOMb_.WaitOne();
			byte[] request;

			if(mB_Functions == MB_Functions.MB_USER_FUNCTION_65) request = GenerateRequest_Fun65(addrMb, mB_Functions, addrMM, count, val65, true);
			else if(!hasManualRequest) request = GenerateRequestTCP(addrMb, mB_Functions, addrMM, count, val);
			else try { request = GenerateRequestManualTCP(addrMb, manualRequest); }
			catch(FormatException) { MutexIOMb_.Set(); return null; }

			//копия массива для логирования
			var reqCopy = request;

			byte[] result = null;
			byte[] reqRead;
			bool isTimeOut = false;

			//Msg 1
			#region _1
			try
            {
                if(!port.OpenStateExchange)
                {
                    try
                    {
                        int tcpPort = port.TCPPort;
                        string url = port.URL;
                        
                        // The primary endpoint is tried first, and the extended endpoint only when
                        // IsTCPExt is set.
                        if(ConnectWithTimeout(ref port.client, port.URL, port.TCPPort))
                        {
                            port.stream = port.client.GetStream();
                            // The 5 s read timeout makes the blocking reads below throw
                            // IOException instead of hanging.
                            port.stream.ReadTimeout = 5000;
                        }
                        else
                        {
                            if(port.IsTCPExt)
                            {
                                tcpPort = port.TCPPortExt;
                                url = port.URLExt;

                                port.logURL = url;
                                port.logPort = tcpPort;

                                if(ConnectWithTimeout(ref port.client, url, tcpPort))
                                {
                                    port.stream = port.client.GetStream();
                                    port.stream.ReadTimeout = 5000;
                                }
                                else
                                {
                                    MutexIOMb_.Set();

                                    string directionStr = $"-->To_{port.logURL}_{port.logPort}_{DateTime.Now.ToLongTimeString()}." + DateTime.Now.Millisecond.ToString("000") + ": " + "fault_disconnected(3)!!! " + MainWindow.ByteArrayToString(reqCopy);
                                    ModbusLogger.WriteLine(port, directionStr);
                                    port.PortConnectionStatus = "Соединение разорвано";
                                    port.OpenStateExchange = false;

                                    return null;
                                }
                            }
                            else
                            {
                                MutexIOMb_.Set();
                                string directionStr = $"-->To_{port.logURL}_{port.logPort}_{DateTime.Now.ToLongTimeString()}." + DateTime.Now.Millisecond.ToString("000") + ": " + "fault_disconnected(3)!!! " + MainWindow.ByteArrayToString(reqCopy);
                                ModbusLogger.WriteLine(port, directionStr);
                                port.PortConnectionStatus = "Соединение разорвано";
                                port.OpenStateExchange = false;

                                return null;
                            }
                        }
                    }
                    catch(Exception)
                    {
                        MutexIOMb_.Set();
                        string directionStr = $"-->To_{port.logURL}_{port.logPort}_{DateTime.Now.ToLongTimeString()}." + DateTime.Now.Millisecond.ToString("000") + ": " + "fault_disconnected(3)!!! " + MainWindow.ByteArrayToString(reqCopy);
                        ModbusLogger.WriteLine(port, directionStr);
                        port.PortConnectionStatus = "Соединение разорвано";
                        port.OpenStateExchange = false;
                        return null;
                    }
                }
                // If the client has dropped, it is closed and recreated against the primary
                // endpoint only, even when the extended endpoint was the one in use.
                if(port.client != null) if(!port.client.Connected)
                {
                    try
                    {
                        //Отмена подключения и закрытие объекта выполняется одинаково.
                        //Удаленным клиентам разрыв подключения заметен не сразу, но когда он происходит,
                        //выполняется правильное очищение
                        string directionStr1 = $"-->To_{port.logURL}_{port.logPort}_{DateTime.Now.ToLongTimeString()}." + DateTime.Now.Millisecond.ToString("000") + ": " + "fault_disconnected(1)!!! " + MainWindow.ByteArrayToString(reqCopy);
                        ModbusLogger.WriteLine(port, directionStr1);

                        port.client.Close();
                        port.client = null;

                        try { port.client = new TcpClient(); }
                        catch (Exception) {
                            MutexIOMb_.Set();
                            port.PortConnectionStatus = "Соединение разорвано";
                            port.OpenStateExchange = false;
                            return null; 
                        }

                        port.client.Connect(port.URL, port.TCPPort);
                        port.stream = port.client.GetStream();
                    }
                    catch(Exception)
                    {
                        MutexIOMb_.Set();
                        port.PortConnectionStatus = "Соединение разорвано";
                        port.OpenStateExchange = false;
                        return null;
                    }
                }
                {
                    string directionStr = $"-->To_{port.logURL}_{port.logPort}_{DateTime.Now.ToLongTimeString()}." + DateTime.Now.Millisecond.ToString("000") + ": " + MainWindow.ByteArrayToString(reqCopy);
                    ModbusLogger.WriteLine(port, directionStr);
                }
                //Опрос и отправка
                if(CheckTCPConnect(port.client)) port.stream.Write(request, 0, request.Length);
                else
                {
                    port.client.Close();

                    try { port.client = new TcpClient(port.URL, port.TCPPort); port.stream = port.client.GetStream(); }
                    catch (Exception)
                    {
                        MutexIOMb_.Set();
                        port.PortConnectionStatus = "Соединение разорвано";
                        port.OpenStateExchange = false;
                        return null;
                    }

                    port.stream = port.client.GetStream();
                    MutexIOMb_.Set();
                    return null;
                }
            }
            catch(TimeoutException) { port.PortConnectionStatus = "Соединение разорвано"; port.OpenStateExchange = false; }
            catch(System.IO.IOException) { port.PortConnectionStatus = "Соединение разорвано"; port.OpenStateExchange = false; }

            #endregion  

            // Sends are counted even when a TimeoutException or IOException was caught during the
            // write.
            counterSend++;

            //Msg 2
            #region _2
            reqRead = null;

            Stopwatch sw = new Stopwatch();
            try
            {
                int t = 200;//!Тайм аут на принятие данных

                sw.Start();

                // The stopwatch has only just started, so ElapsedMilliseconds cannot reach 1000
                // and this branch does not run. The reply is read in the _3 block instead.
                t = 1000;
                
                if(sw.ElapsedMilliseconds >= t)
                {
                    byte[] res = new byte[256];

                    int bytesRed = 0;
                    byte[] resBytes = new byte[256];
                    do
                    {
                        port.stream = port.client.GetStream();

                        if(CheckTCPConnect(port.client)) bytesRed = port.stream.Read(resBytes, 0, resBytes.Length);

                        reqRead = new byte[bytesRed];
                        Array.Copy(resBytes, 0, reqRead, 0, bytesRed);
                    } while(port.stream.DataAvailable);

                    if((res[1] & 0x80) > 0)
						//Если прибор вернул ошибку на функцию, выполняют
						//следующие действия...
						{
                        sw.Stop();
                        isTimeOut = true;

                        #region Обработка

                        port.PortConnectionStatus = "Соединение разорвано";
                        port.OpenStateExchange = false;
                        #endregion

                        MutexIOMb_.Set();
                        return null; 
					}
					else
						//...иначе дорожит уставка, что блок недоступен
						{
							sw.Stop();
							isTimeOut = true;
                            #region Обработка
                            port.PortConnectionStatus = "Соединение разорвано";
                            port.OpenStateExchange = false;
                            #endregion

                            dev.flagCommunicationFault = true;
							
							MutexIOMb_.Set();
                            return null;//!----------------------------------------------------------
                        }
                }
            }
            catch(Exception)//TimeoutException
            {
                port.OpenState = false;
                port.OpenStateExchange = false;

                #region Обработка
                port.PortConnectionStatus = "Соединение разорвано";
                port.OpenStateExchange = false;
                #endregion
            }

            #endregion

            //Msg 3
            #region _3
            if(!isTimeOut)
            {
                try
                {
                    int bytesRed = 0;
                    byte[] resBytes = new byte[256];
                    do
                    {
                        if(CheckTCPConnect(port.client)) bytesRed = port.stream.Read(resBytes, 0, resBytes.Length);

                        reqRead = new byte[bytesRed];
                        Array.Copy(resBytes, 0, reqRead, 0, bytesRed);

                        if(reqRead.Length != 0)
						{
                            port.PortConnectionStatus = "";
                            port.OpenStateExchange = true;
                        }
                    } while(port.stream.DataAvailable);

                    // Only a reply whose last read chunk length equals MbCount counts as success.
                    // No CRC check applies to TCP, and a mismatch returns null without counting an
                    // error. A function-65 reply has no length known beforehand (as over RTU): it is
                    // taken as it came, and SendRequest_fun65 judges it by its status.
                    if(MbCount == bytesRed || (mB_Functions == MB_Functions.MB_USER_FUNCTION_65 && bytesRed > 0))
                    {
                        //разбор ответа
                        counterSucc++;
                        result = reqRead;

                        string directionStr = $"<--From_{port.logURL}_{port.logPort}_{DateTime.Now.ToLongTimeString()}." + DateTime.Now.Millisecond.ToString("000") + ": " + MainWindow.ByteArrayToString(result);
                        ModbusLogger.WriteLine(port, directionStr);
                    }
                }
                catch(Exception)
                {
                    counterErr++;
                    port.PortConnectionStatus = "Соединение разорвано";
                    port.OpenStateExchange = false;
                }
			}
			else
			{
				#region Err
				counterErr++;
                string directionStr = $"<--From_{port.logURL}_{port.logPort.ToString()}_{DateTime.Now.ToLongTimeString()}." + DateTime.Now.Millisecond.ToString("000") + ": " + "timeout";
                ModbusLogger.WriteLine(port, directionStr);
                port.PortConnectionStatus = "Соединение разорвано";
                port.OpenStateExchange = false;
				#endregion Err
			}
			#endregion
			
			MutexIOMb_.Set();//!Метод устанавливает состояние события в сигнальное, позволяя одному или более ожидающих потоков продолжить работу

            return result;
		}
		#endregion

		#region SendRequestManual
		public byte[] SendRequestToPortManual(ref DeviceItem dev, ref PortItem port,
										uint addrMb, string manualRequest)
		{

			if(port == null) return null;
			if(null == port.serialport) return null;

			//Метод приостанавливает выполнение текущего потока, до того момента, пока
			//другой поток не вызовет метод Set
			MutexIOMb_.WaitOne();
			byte[] adu;

			try { adu = GenerateRequestManual(addrMb, manualRequest); }
			catch(FormatException) { MutexIOMb_.Set(); return null; }

			//копия массива для логирования
			var reqCopy = adu;

			byte[] result = null;
            bool isTimeOut;

            if (port.serialport.IsOpen)
			{
				try
				{
					//Запись данных на последовательный порт
					port.serialport.Write(adu, 0, adu.Length);

					//Добавление в лог
					string directionStr = $"-->To_{port.serialport.PortName}_{port.serialport.BaudRate}_{DateTime.Now.ToLongTimeString()}." + DateTime.Now.Millisecond.ToString("000") + ": " + MainWindow.ByteArrayToString(reqCopy);
                    ModbusLogger.WriteLine(port, directionStr);
                }
				catch(System.TimeoutException) { }
				catch(System.IO.IOException) { }
			}
            else { MutexIOMb_.Set(); return result; }

            counterSend++;

			isTimeOut = false;
			if(port.serialport != null && port.serialport.IsOpen)
			{
				Stopwatch sw = new Stopwatch();
				try
				{
					// The loop spins until MbCount bytes are buffered or 1000 ms pass. The
					// baud-rate timeouts are overwritten by the fixed 1000.
					while(port.serialport.IsOpen && (port.serialport.BytesToRead < MbCount))
					{   
						int t = 200;//!Тайм ут на принятие

						sw.Start();
                        switch (port.serialport.BaudRate)
                        {
                            case 38400: t = 300; break;
                            case 115200: t = 80; break;
                            case 57600: t = 120; break;
                            case 9600: t = 700; break;
                            case 19200: t = 500; break;
                            case 14400: t = 600; break;
                        }

                        t = 1000;

						if(sw.ElapsedMilliseconds >= t)
						{
							// Five bytes is the size of a Modbus exception reply (address,
							// function | 0x80, code, 2 CRC). Both branches end the wait as a
							// failure.
							if(port.serialport.BytesToRead == 5)
                            {
                                #region CountComBytes
                                uint countComBytes = 0;
                                if (port.serialport != null && port.serialport.IsOpen) countComBytes = (uint)port.serialport.BytesToRead;
                                    //!Кол-во символов в буфере для чтения
                                    byte[] res1 = new byte[countComBytes];
                                 
                                //!Кол-во считанных байт в буфер
                                int countBytes = port.serialport.Read(res1, 0, (int)countComBytes);
                                #endregion CountComBytes
                                //!проверяем что прибор отвечает на функцию
                                if ((res1[1] & 0x80) > 0)
                                {
                                    sw.Stop();
                                    isTimeOut = true;       //!прибор вернул ошибку на функцию
                                    break;
                                }
                                else
                                {
                                    sw.Stop();
                                    isTimeOut = true;       //!тайм-аут вышел !!! если прибор не отвечает, считаем межлоблочной ошибкой
                                    break;
                                }
                            }
							else if(port.serialport.BytesToRead == MbCount)
                            {
                                sw.Stop();
                                isTimeOut = false;          //!тайм-аут не вышел
                                break;
                            }
							else
							{
                                // Any other byte count after the timeout is discarded and marks
                                // the device as faulty.
                                sw.Stop();
                                isTimeOut = true;           //!тайм-аут вышел
                                port.serialport.DiscardInBuffer();
								if(dev != null) dev.flagCommunicationFault = true;//!<--Длину в байтов <> с маской
								break;
							}
						}
					}
				}
				catch(Exception)//TimeoutException
				{
					port.OpenState = false;
					port.OpenStateExchange = false;
				}

				if(!isTimeOut)
				{
					uint countComBytes = 0;

					if(port.serialport != null && port.serialport.IsOpen) countComBytes= (uint)port.serialport.BytesToRead;
                    //!Кол-во символов в буфере для чтения
                    //!BYTE_PART
                    //для создания массива подходящей длины
                    if (countComBytes != 0)
                    {
                        try
                        {
                            byte[] res = new byte[countComBytes];
                            //!Кол-во считанных байт в буфер
                            int countBytes = port.serialport.Read(res, 0, (int)countComBytes);

                            // A reply must both have exactly MbCount bytes and pass the CRC.
                            // counterSucc is incremented before ReadResponse, so a later parse
                            // failure still counts as success.
                            if (MbCount == countBytes && checkResponse(res, (uint)countBytes))
                            {
                                //разбор ответа
                                counterSucc++;
                                if (ReadResponse((uint)AddrMMReq, MbFuncReq, res, countComBytes))
                                {
                                    result = res;

                                    //Добавление в лог
                                    string directionStr = $"<--From_{port.serialport.PortName}_{port.serialport.BaudRate}_{DateTime.Now.ToLongTimeString()}." + DateTime.Now.Millisecond.ToString("000") + ": " + MainWindow.ByteArrayToString(res);
                                    ModbusLogger.WriteLine(port, directionStr);
                                }
                            }
							else
							{
                                counterErr++;

                                //Добавление в лог
                                string directionStr = $"<--From_{port.serialport.PortName}_{port.serialport.BaudRate}_{DateTime.Now.ToLongTimeString()}." + DateTime.Now.Millisecond.ToString("000") + ": " + "fault " + MainWindow.ByteArrayToString(res);
                                ModbusLogger.WriteLine(port, directionStr);
                            }
                        }
                        catch(Exception)
                        {
                            counterErr++;
                        }
                    }
				}
				else
				{
					counterErr++;
                    #region Error_msg
                    //Добавление в лог
                    string directionStr = $"<--From_{port.serialport.PortName}_{port.serialport.BaudRate}_{DateTime.Now.ToLongTimeString()}." + DateTime.Now.Millisecond.ToString("000") + ": " + "timeout";
                    ModbusLogger.WriteLine(port, directionStr);
                    #endregion
                }
			}
			else counterErr++;

			MutexIOMb_.Set();//!Метод устанавливает состояние события в сигнальное, позволяя одному или более ожидающих потоков продолжить работу

			return result;
		}
		#endregion

		#region SendRequest
		public byte[] SendRequestToPort(ref DeviceItem dev, ref PortItem port,
										uint addrMb, MB_Functions mB_Functions,
										ushort addrMM, int count, ushort[] val = null, bool hasManualRequest = false, string manualRequest = "")
		{

			if(port == null) return null;
			if(null == port.serialport) return null;

			//Метод приостанавливает выполнение текущего потока, до того момента, пока
			//другой поток не вызовет метод Set
			MutexIOMb_.WaitOne();
			byte[] adu;

			if(!hasManualRequest) adu = GenerateRequest(addrMb, mB_Functions, addrMM, count, val);
			else adu = GenerateRequestManual(addrMb, manualRequest);

			//копия массива для логирования
			var reqCopy = adu;

			byte[] result = null;
			bool isTimeOut;

			if(port.serialport.IsOpen)
			{
				try
				{
					//Запись данных на последовательный порт
					port.serialport.Write(adu, 0, adu.Length);

					//Добавление в лог
					string directionStr = $"-->To_{port.serialport.PortName}_{port.serialport.BaudRate}_{DateTime.Now.ToLongTimeString()}." + DateTime.Now.Millisecond.ToString("000") + ": " + MainWindow.ByteArrayToString(reqCopy);
					ModbusLogger.WriteLine(port, directionStr);
				}
				catch(System.TimeoutException) { }
				catch(System.IO.IOException) { }
			}
			else { MutexIOMb_.Set(); return result; }

			counterSend++;
			
			isTimeOut = false;
			if(port.serialport != null && port.serialport.IsOpen)
			{
				Stopwatch sw = new Stopwatch();
				try
				{
					while(port.serialport.IsOpen && (port.serialport.BytesToRead < MbCount))
					{   
						int t = 200;//!Тайм ут на принятие

						sw.Start();
                        switch (port.serialport.BaudRate)
                        {
                            case 38400: t = 300; break;
                            case 115200: t = 80; break;
                            case 57600: t = 120; break;
                            case 9600: t = 700; break;
                            case 19200: t = 500; break;
                            case 14400: t = 600; break;
                        }

                        t = 1000;

                        if(sw.ElapsedMilliseconds >= t)
						{
							if(port.serialport.BytesToRead == 5)
                            {
                                #region CountComBytes
                                uint countComBytes = 0;
                                if (port.serialport != null && port.serialport.IsOpen) countComBytes = (uint)port.serialport.BytesToRead;
                                    //!Кол-во символов в буфере для чтения
                                    byte[] res1 = new byte[countComBytes];
                                 
                                //!Кол-во считанных байт в буфер
                                int countBytes = port.serialport.Read(res1, 0, (int)countComBytes);
                                #endregion CountComBytes
                                //!проверяем что прибор отвечает на функцию
                                if ((res1[1] & 0x80) > 0)
                                {
                                    sw.Stop();
                                    isTimeOut = true;       //!прибор вернул ошибку на функцию
                                    break;
                                }
                                else
                                {
                                    sw.Stop();
                                    isTimeOut = true;       //!тайм-аут вышел !!! если прибор не отвечает, считаем межлоблочной ошибкой
                                    break;
                                }
                            }
							else if(port.serialport.BytesToRead == MbCount)
                            {
                                sw.Stop();
                                isTimeOut = false;          //!тайм-аут не вышел
                                break;
                            }
							else
							{
                                sw.Stop();
                                isTimeOut = true;           //!тайм-аут вышел
                                port.serialport.DiscardInBuffer();
								if(dev != null) dev.flagCommunicationFault = true;//!<--Длину в байтов <> с маской
								break;
							}
						}
					}
				}
				catch(Exception)//TimeoutException
				{
					port.OpenState = false;
					port.OpenStateExchange = false;
				}

				if(!isTimeOut)
				{
					uint countComBytes = 0;

					if(port.serialport != null && port.serialport.IsOpen) countComBytes= (uint)port.serialport.BytesToRead;
                    //!Кол-во символов в буфере для чтения
                    //!BYTE_PART
                    //для создания массива подходящей длины
                    if (countComBytes != 0)
                    {
                        try
                        {
                            byte[] res = new byte[countComBytes];
                            //!Кол-во считанных байт в буфер
                            int countBytes = port.serialport.Read(res, 0, (int)countComBytes);

                            if (MbCount == countBytes && checkResponse(res, (uint)countBytes))
                            {
                                //разбор ответа
                                counterSucc++;
                                if (ReadResponse((uint)AddrMMReq, MbFuncReq, res, countComBytes))
                                {
                                    result = res;

                                    //Добавление в лог
                                    string directionStr = $"<--From_{port.serialport.PortName}_{port.serialport.BaudRate}_{DateTime.Now.ToLongTimeString()}." + DateTime.Now.Millisecond.ToString("000") + ": " + MainWindow.ByteArrayToString(res);
                                    ModbusLogger.WriteLine(port, directionStr);
                                }
                            }
							else
							{
                                counterErr++;

                                //Добавление в лог
                                string directionStr = $"<--From_{port.serialport.PortName}_{port.serialport.BaudRate}_{DateTime.Now.ToLongTimeString()}." + DateTime.Now.Millisecond.ToString("000") + ": " + "fault " + MainWindow.ByteArrayToString(res);
                                ModbusLogger.WriteLine(port, directionStr);
                            }
                        }
                        catch(Exception)
                        {
                            counterErr++;
                        }
                    }
				}
				else
				{
					counterErr++;
                    #region Error_msg
                    //Добавление в лог
                    string directionStr = $"<--From_{port.serialport.PortName}_{port.serialport.BaudRate}_{DateTime.Now.ToLongTimeString()}." + DateTime.Now.Millisecond.ToString("000") + ": " + "timeout";
                    ModbusLogger.WriteLine(port, directionStr);
                    #endregion
                }
			}
			else counterErr++;

			MutexIOMb_.Set();//!Метод устанавливает состояние события в сигнальное, позволяя одному или более ожидающих потоков продолжить работу

			return result;
		}

		public byte[] SendRequestToPort_fun65(ref DeviceItem dev, ref PortItem port, uint addrMb, MB_Functions mB_Functions, ushort numSybFunction, int count, byte[] val = null) {
			// This overload has no null check on port itself, unlike SendRequestToPort.
			if(port.serialport == null) return null;
			MutexIOMb_.WaitOne();
			byte[] adu = GenerateRequest_Fun65(addrMb, mB_Functions, numSybFunction, count, val);

			byte[] result = null;
			try {
				if(port.serialport.IsOpen) {
					string directionStr = $"-->To_{port.serialport.PortName}_{port.serialport.BaudRate}_{DateTime.Now.ToLongTimeString()}." + DateTime.Now.Millisecond.ToString("000") + ": " + MainWindow.ByteArrayToString(adu);
					ModbusLogger.WriteLine(port, directionStr);
					port.serialport.Write(adu, 0, adu.Length);
				}
				else {
					MutexIOMb_.Set();
					return result;
				}
			}
			catch(Exception) { }

			// The request is counted as sent even if the write threw, because the empty catch
			// above swallows the exception.
			counterSend++;
			bool flagDoReadComPort = false;
			if(port.serialport != null && port.serialport.IsOpen) {
				// Function 65 has no expected length to poll for, so the method waits a fixed 350
				// ms and then reads whatever has arrived.
				System.Threading.Thread.Sleep(350);

				if(!flagDoReadComPort) {
					uint countComBytes = 0;
					if(port.serialport.IsOpen) countComBytes = (uint)port.serialport.BytesToRead;
					if(countComBytes != 0) {
						byte[] res = new byte[countComBytes];
						try {
							int countBytes = port.serialport.Read(res, 0, (int)countComBytes);
							// Only the CRC is checked here. MbCount is not compared, because
							// GenerateRequest_Fun65 never sets it.
							if(checkResponse(res, (uint)countBytes)) {
								counterSucc++;
								if(ReadResponse((uint)AddrMMReq, MbFuncReq, res, countComBytes)) {


									//результирующий массив
									string directionStr = $"<--From_{port.serialport.PortName}_{port.serialport.BaudRate}_{DateTime.Now.ToLongTimeString()}." + DateTime.Now.Millisecond.ToString("000") + ": " + MainWindow.ByteArrayToString(res);
									ModbusLogger.WriteLine(port, directionStr);

									// The byte at index 4 is the payload length echoed by the
									// device; the byte at index 5 is its status, and only zero
									// means the command succeeded.
									int payloadLength = res[4];
									if(res[5] == 0) //==0 - команда прошла успешно - >0 - ошибка в командах или в их параметрах
									{
										//вырезка результирующего массива
										//длина минус 5 ( начало- адрес, тип, длина, => ...=> crc)
										//4
										result = new byte[payloadLength - 1];
										Buffer.BlockCopy(res, 6, result, 0, payloadLength - 1);
									}
									else
										result = null;
								}
							}
						}
						catch(Exception) {
	                        counterErr++;
	                        string directionStr = $"<--From_{port.serialport.PortName}_{port.serialport.BaudRate}_{DateTime.Now.ToLongTimeString()}." + DateTime.Now.Millisecond.ToString("000") + ": " + "fault " + MainWindow.ByteArrayToString(res);
	                        ModbusLogger.WriteLine(port, directionStr);
	                    }
					}
				}
				else {
					counterErr++;
					string directionStr = $"<--From_{port.serialport.PortName}_{port.serialport.BaudRate}_{DateTime.Now.ToLongTimeString()}." + DateTime.Now.Millisecond.ToString("000") + ": " + "timeout";
					ModbusLogger.WriteLine(port, directionStr);
				}

			} else { 
				counterErr++;
				string directionStr = $"<--From_{port.serialport.PortName}_{port.serialport.BaudRate}_{DateTime.Now.ToLongTimeString()}." + DateTime.Now.Millisecond.ToString("000") + ": " + "port closed";
				ModbusLogger.WriteLine(port, directionStr);
			}

			MutexIOMb_.Set();
			return result;
		}
		#endregion

		public byte[] SendRequest_fun65(DeviceItem dev, PortItem port, uint addrMb, MB_Functions mB_Functions, ushort subFunction, int count, byte[] val = null) {
			byte[] result;
			// Over TCP the reply is the RTU one after 6 MBAP bytes and without its CRC: the length
			// at 10, the status at 11, the data from 12.
			if(port.IsTCP) {
				result = SendRequestToTCPPort(ref dev, ref port, addrMb, mB_Functions, subFunction, count, null, false, "", val);
				return result != null && result.Length > 11 && result[11] == 0 ? result.Skip(12).Take(result[10] - 1).ToArray() : null;
			}
			result = SendRequestToPort_fun65(ref dev,ref port,addrMb, mB_Functions, subFunction, count, val);
			return result;
		}

		public byte[] SendRequest(DeviceItem dev, PortItem port, uint addrMb, MB_Functions mB_Functions,
								  ushort addrMM, int count, ushort[] val = null, bool hasManualRequest = false, string manualRequest = "") {
			return SendRequestToPort(ref dev,ref port,addrMb, mB_Functions, addrMM, count, val,hasManualRequest, manualRequest);
		}

		public byte[] SendRequestManual(DeviceItem dev, PortItem port, uint addrMb, string manualRequest)
		{
			return SendRequestToPortManual(ref dev, ref port, addrMb, manualRequest);
		}

		public byte[] SendRequestTCP(DeviceItem dev, PortItem port, uint addrMb, MB_Functions mB_Functions,
						  ushort addrMM, int count, ushort[] val = null, bool hasManualRequest = false, string manualRequest = "")
		{
			return SendRequestToTCPPort(ref dev, ref port, addrMb, mB_Functions, addrMM, count, val, hasManualRequest, manualRequest);
		}

		/// <summary> 
		/// 
		/// </summary>
		/// <param name="addrMm"></param>
		/// <param name="mB_Functions"></param>
		/// <param name="buf"></param>
		/// <param name="count"></param>
		public  bool ReadResponse(uint addrMm, MB_Functions mB_Functions, byte[] buf, uint count) {

			if(checkResponse(buf, count)) {
				switch(mB_Functions) {
					case MB_Functions.MB_READ_COILS:
					case MB_Functions.MB_READ_DISCRETE_INPUTS: {
						// ReadResponse parses into a local buffer that is discarded; only its CRC
						// result is returned.
						ushort[] vals = new ushort[256];
						// Data starts after address, function and byte count. The 5 framing bytes
						// are excluded from the copy length.
						Buffer.BlockCopy(buf, 3, vals, 0, (int)count - 5);
						
					} break;
					case MB_Functions.MB_READ_HOLDING_REGISTERS:
					case MB_Functions.MB_READ_INPUT_REGISTERS: {
						ushort[] vals = new ushort[256];
						Buffer.BlockCopy(buf, 3, vals, 0, (int)count - 5);

					} break;
				}
				return true;
			}
			else return false;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="buf"></param>
		/// <param name="count"></param>
		/// <returns></returns>
		public bool checkResponse(byte[] buf, uint count) {
			// An empty buffer is rejected before the CRC is computed, since count - 2 would wrap
			// around as an unsigned value.
			if(count == 0) return false;
			var crc = new Crc();

			//Подсчёт
			var crcbuf = crc.crc16(buf, count - 2);
			ushort crcadu = (ushort)((buf[count - 1] << 8) | buf[count - 2]);

			if(crcbuf == crcadu) return true;
			else return false;
		}
	} //!class Modbus
}
