/*
 * Turns device data into text and drives the window's editor UI. Two static lookups turn numeric
 * message and event codes, plus their parameter words, into Russian descriptions. Three static
 * decoders copy register values from a web JSON reply, a Modbus TCP reply or a Modbus RTU reply
 * into one caller-owned ushort array indexed by register address. The connect methods check
 * port.Protocol, open the COM port for RTU, and create an Exchange on which StartThreadRead is
 * called. The remaining handlers disable the editors around an upload that runs on a worker thread
 * and reports back through the Dispatcher, handle paste-mode clicks and Escape, open the device
 * editor, and on close save or cancel, abort threads and delete a scheduled task before shutdown.
 */
using System;
using KIWIMonitor.Modbus;
using System.CodeDom;
using KIWIMonitor.StationElements;
using System.Timers;
using System.Threading;
using KIWIMonitor.Helpers;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Win32;
using System.ComponentModel;
using System.Windows.Controls;
using System.Text;
using System.Text.Json;
using System.Net.Http;
using KIWIMonitor.Models;
namespace KIWIMonitor
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Builds a readable text for a device message from its id and parameter words. The outer
        /// switch picks the message kind and, for many ids, an inner switch on data[0] picks the
        /// sub-code. Any id without a case falls to the last default, so id 10 gives "Код 10". The
        /// caller must pass a data array long enough for the chosen id: most ids read data[0], id
        /// 27 reads data[1], and ids 38 to 40 read up to data[2].
        /// </summary>
        public static String getMessageDescriptionLutic(int id, int[] data)
        {
            switch (id)
            {
                case 0:
                    return "Включение Лютик";
                case 1:
                    // Each inner default keeps unknown sub-codes readable instead of failing. Some
                    // defaults use a fixed placeholder and some print the raw number.
                    switch (data[0])
                    {
                        case 0:
                            return "Режим питания от сети";
                        case 1:
                            return "Режим питания от USB";
                        default:
                            return "Режим питания «X»";
                    }
                case 2:
                    switch (data[0])
                    {
                        case 0:
                            return "Восстановление хранилища MCU FLASH после сбоя";
                        case 1:
                            return "Восстановление хранилища NAND FLASH после сбоя";
                        default:
                            return "Восстановление хранилища (X) после сбоя";
                    }
                case 3:
                    switch (data[0])
                    {
                        case 0:
                            return "НЕРВ - УРОВ сраб.";
                        case 1:
                            return "НЕРВ - Пуск ЗДЗ по I";
                        case 2:
                            return "НЕРВ - ЛЗШ датчик";
                        case 3:
                            return "НЕРВ - АВР на вкл. СВ";
                        case 4:
                            return "НЕРВ - ВНР на откл. СВ";
                        default:
                            return "НЕРВ - (код-" + data[0].ToString() + ")";
                    }
                case 4:
                    return "Лютик готов";
                case 5:
                    return "USB кабель подключен";
                case 6:
                    return "USB кабель отключен";
                case 7:
                    return "Сбой тактового генератора";
                case 8:
                    switch (data[0])
                    {
                        case 0:
                            return "Уровень доступа 'полный доступ' активирован";
                        case 1:
                            return "Уровень доступа 'наладчик РЗА' активирован";
                        case 2:
                            return "Уровень доступа 'инженер РЗА' активирован";
                        case 3:
                            return "Уровень доступа 'оперативный персонал' активирован";
                        case 4:
                            return "Уровень доступа 'только чтение' активирован";
                        default:
                            return "Уровень доступа X активирован";
                    }
                case 9:
                    switch (data[0])
                    {
                        case 0:
                            return "Уровень доступа 'полный доступ' деактивирован";
                        case 1:
                            return "Уровень доступа 'наладчик РЗА' деактивирован";
                        case 2:
                            return "Уровень доступа 'инженер РЗА' деактивирован";
                        case 3:
                            return "Уровень доступа 'оперативный персонал' деактивирован";
                        case 4:
                            return "Уровень доступа 'только чтение' деактивирован";
                        default:
                            return "Уровень доступа X деактивирован";
                    }
                case 12:
                    return "Изменение уставок из KIWI";
                case 13:
                    return "Изменение уставок из АСУ";
                case 14:
                    switch (data[0])
                    {
                        default:
                            // This switch has only a default, so the sign of data[0] alone decides
                            // the text. A positive value is printed as volts, for example 24 gives
                            // "... 24 В", while zero or a negative value gives the placeholder.
                            if (data[0] > 0)
                                return "Неверное напряжение питания " + data[0].ToString() + " В";
                            else
                                return "Неверное напряжение питания (X) В";
                    }
                case 15:
                    switch (data[0])
                    {
                        case 1:
                            return "Неисправность «Лютик». Неисправность АЦП МК";
                        case 2:
                            return "Неисправность «Лютик». Неисправность токового канала (соотношение точного/грубого) (алгоритм отключен)";
                        case 3:
                            return "Неисправность «Лютик». Неисправность CAN";
                        case 4:
                            return "Неисправность «Лютик». Неисправность кварцевого резонатора";
                        case 5:
                            return "Неисправность «Лютик». Неисправность чипа памяти NAND";
                        case 6:
                            return "Неисправность «Лютик». Неисправность часов реального времени";
                        case 7:
                            return "Неисправность «Лютик». Структура параметров калибровки не соответствует версии микропрограммы";
                        case 8:
                            return "Неисправность «Лютик». Параметры калибровки не заданы";
                        case 9:
                            return "Неисправность «Лютик». Неисправность системы питания";
                        case 10:
                            return "Неисправность «Лютик». Неисправность пороговой ячейки";
                        case 12:
                            return "Неисправность «Лютик». Количество переключений блинкера превышает допустимую норму";
                        case 13:
                            return "Неисправность «Лютик». Неисправность НЕРВ";
                        case 14:
                            return "Неисправность «Лютик». Дата/время некорректные";
                        case 15:
                            return "Неисправность «Лютик». Ошибка контрольной суммы хранилища уставок";
                        case 16:
                            return "Неисправность «Лютик». Структура хранилища уставок или файловой системы не соответствует версии микропрограммы";
                        case 17:
                            return "Неисправность «Лютик». Неисправность системы хранения счетчиков";
                        case 18:
                            return "Неисправность «Лютик». Заводские настройки не заданы пользователем";
                        case 19:
                            return "Неисправность «Лютик». Ионистр поврежден, или емкость не соответствует допустимой";
                        case 20:
                            return "Неисправность «Лютик». Датчик температуры поврежден или температура вне диапазона";
                        case 21:
                            return "Неисправность «Лютик». Неисправность токового канала (постоянная составляющая)";
                        default:
                            return "Неисправность «Лютик» (код " + data[0].ToString() + ")";
                    }
                case 16:
                    return "Ошибка записи уставок";
                case 17:
                    switch (data[0])
                    {
                        case 1:
                            return "НЕРВ - неизвестное устройство в сети";
                        case 2:
                            return "НЕРВ - несконфигурированное устройство в сети";
                        case 3:
                            return "НЕРВ - потеря устройства в сети";
                        case 4:
                            return "НЕРВ - в сети отсутствуют все подписчики типа ВВ (Ввод)";
                        case 5:
                            return "НЕРВ - в сети отсутствуют все издатели";
                        case 6:
                            return "НЕРВ - нарушение обмена в сети";
                        case 7:
                            return "НЕРВ - отсутствует конфигурация";
                        case 8:
                            return "НЕРВ - Резерв в сети";
                        default:
                            return "Неисправность НЕРВ (код " + data[0].ToString() + ")";
                    }
                case 18:
                    return "Напряжение питания понижено";
                case 21:
                    return "Кнопка ВКЛ нажата";
                case 22:
                    return "Кнопка ВЫКЛ нажата";
                case 23:
                    return "Кнопка СБРОС нажата";
                case 25:
                    switch (data[0])
                    {
                        case 0:
                            return "НЕРВ - ОПРОБОВАНИЕ - УРОВ сраб.";
                        case 1:
                            return "НЕРВ - ОПРОБОВАНИЕ - Пуск ЗДЗ по I";
                        case 2:
                            return "НЕРВ - ОПРОБОВАНИЕ - ЛЗШ датчик";
                        case 3:
                            return "НЕРВ - ОПРОБОВАНИЕ - АВР на вкл. СВ";
                        case 4:
                            return "НЕРВ - ОПРОБОВАНИЕ - ВНР на откл. СВ";
                        default:
                            return "НЕРВ - ОПРОБОВАНИЕ - " + data[0].ToString();
                    }
                case 26:
                    return "НЕРВ - ФК старт " + data[0].ToString();
                case 27:
                    // Only the second parameter word decides success here. Zero means the
                    // successful variant and any other value means the unsuccessful one, whatever
                    // data[0] holds.
                    switch (data[1])
                    {
                        case 0:
                            return "НЕРВ - ФК стоп (УСПЕШНЫЙ)";
                        default:
                            return "НЕРВ - ФК стоп (НЕУСПЕШНЫЙ)";
                    }
                case 28:
                    return "Отсутствие подтверждения входа в режим ФК НЕРВ от устройства " + data[0].ToString();
                case 29:
                    return "Устройство вне конфигурации " + data[0].ToString();
                case 30:
                    return "Остановка диагностики НЕРВ устройства " + data[0].ToString();
                case 33:
                    switch (data[0])
                    {
                        case 0:
                            return "Дата/время изменено пользователем по сети НЕРВ";
                        case 1:
                            return "Дата/время изменено пользователем";
                        default:
                            return "Дата/время изменено " + data[0].ToString();
                    }
                case 34:
                    return "Ошибка CRC NAND";
                case 36:
                    return "Ошибка CRC NVMEM";
                case 37:
                    return "Перезапуск (код перезапуска - " + data[0].ToString() + ")";
                case 38:
                    // Two parameter words are printed as they arrive, with no scaling: the channel
                    // number from data[0] and the threshold from data[1].
                    return "Постоянная составляющая канала №" + data[0].ToString() + " выше " + data[1].ToString();
                case 39:
                    // This case needs at least three parameter words: the measured value, then the
                    // minimum and the maximum of the allowed range.
                    return "Опорное напряжение АЦП1 " + data[0].ToString() + " вне допустимых пределов [" + data[1].ToString() + "min.." + data[2].ToString() + "max]";
                case 40:
                    return "Ресурс блинкера " + data[0].ToString() + " исчерпан (" + data[1].ToString() + " переключений)";
                case 41:
                    return "Неисправность датчика температуры";
                case 42:
                    return "Ошибка CRC при инициализации региона " + data[0].ToString() + " NVMEM";
                case 43:
                    return "Неисправность аналогового входа №" + data[0].ToString() + " (соотношения точных/грубых каналов неверные)";
                case 44:
                    switch (data[0])
                    {
                        case 0:
                            return "Неисправность ионистра - Снижение емкости";
                        case 1:
                            return "Неисправность ионистра - Обрыв цепи заряда, отсутствие";
                        default:
                            return "Неисправность ионистра " + data[0].ToString();
                    }
                case 45:
                    switch (data[0])
                    {
                        case 0:
                            return "Время восстановлено (код-0) RTC";
                        case 1:
                            return "Время восстановлено (код-1) Дата производства блока";
                        case 2:
                            return "Время восстановлено (код-2) Дата производства микропрограммы";
                        case 3:
                            return "Время восстановлено (код-3) Энергонезависимая память";
                        case 4:
                            return "Время восстановлено (код-4) Журналы";
                        case 5:
                            return "Время восстановлено (код-5) Копия энергонезависимой памяти в NAND";
                        case 6:
                            return "Время восстановлено (код-6) Время зашитое в код ПО, равное 20.03.2019 00:00:00.000";
                        default:
                            return "Время восстановлено (код - " + data[0].ToString() + ")";
                    }
                case 46:
                    switch (data[0])
                    {
                        case 0:
                            return "Оперативное включение из АСУ";
                        case 1:
                            return "Оперативное включение из KIWI";
                        case 2:
                            return "Оперативное отключение из АСУ";
                        case 3:
                            return "Оперативное отключение из KIWI";
                        case 4:
                            return "Съем сигнализации из АСУ";
                        case 5:
                            return "Съем сигнализации из KIWI";
                        case 6:
                            return "Режим функционального контроля включен";
                        case 7:
                            return "Режим функционального контроля выключен";
                        case 8:
                            return "Режим конфигурирования НЕРВ включен";
                        case 9:
                            return "Режим конфигурирования НЕРВ выключен";
                        case 10:
                            return "ФК Лютик обновлен";
                        case 11:
                            return "ФК Лютик - ошибка обновления";
                        case 12:
                            return "НЕРВ - конфигурация обновлена";
                        case 13:
                            return "НЕРВ - временная конфигурация обновлена";
                        case 14:
                            return "НЕРВ - сброс конфигурации";
                        case 15:
                            return "НЕРВ - отмена обновления конфигурации";
                        case 16:
                            return "НЕРВ - ошибка обновления конфигурации";
                        default:
                            return "(код-" + data[0].ToString() + ")";
                    }
                case 48:
                    // Cases 48 to 51 receive a zero-based input or relay index and show it
                    // one-based. For example, data[0] = 0 is shown as "№1" and data[0] = 7 as
                    // "№8".
                    return "Срабатывание дискретного входа №" + (data[0] + 1).ToString();
                case 49:
                    return "Возврат дискретного входа №" + (data[0] + 1).ToString();
                case 50:
                    return "Срабатывание реле №" + (data[0] + 1).ToString();
                case 51:
                    return "Возврат реле №" + (data[0] + 1).ToString();
                case 52:
                    return "Обновлено ПО устройства";
                default:
                    // The trailing empty string adds nothing; the result is just "Код " followed
                    // by the id.
                    return "Код " + id.ToString() + "";
            }
        }
        /// <summary>
        /// Maps a protection or event code to a fixed Russian label. It takes no parameter words.
        /// The codes are sparse, so gaps such as 3, 8 or 11 reach the default and come back as "Код
        /// &lt;id&gt;".
        /// </summary>
        public static String getEventDescriptionLutic(int id)
        {
            switch (id)
            {
                case 0:
                    return "Срабатывание ТО 1";
                case 1:
                    return "Пуск ТО 2";
                case 2:
                    return "Срабатывание ТО 2";
                case 4:
                    return "Пуск МТЗ";
                case 5:
                    return "Срабатывание МТЗ";
                case 6:
                    return "Пуск УМТЗ";
                case 7:
                    return "Срабатывание УМТЗ";
                case 9:
                    return "Перегрузка сигнал";
                case 10:
                    return "Перегрузка отключение";
                case 12:
                    return "Пуск ЛЗШ";
                case 13:
                    return "Срабатывание ЛЗШ";
                case 14:
                    return "Неисправность ЛЗШ";
                case 17:
                    return "Срабатывание ЗДЗ";
                case 18:
                    return "Неисправность ЗДЗ";
                case 19:
                    return "Пуск ЗОФ";
                case 20:
                    return "Сигнализация ЗОФ";
                case 21:
                    return "Отключение ЗОФ";
                case 22:
                    return "Пуск ОЗЗ 1";
                case 23:
                    return "Сигнализация ОЗЗ 1";
                case 24:
                    return "Отключение ОЗЗ 1";
                case 25:
                    return "Пуск ОЗЗ 2";
                case 26:
                    return "Срабатывание ОЗЗ 2";
                case 28:
                    return "Срабатывание УРОВ";
                case 30:
                    return "Пуск АПВ 1";
                case 32:
                    return "Срабатывание АПВ";
                case 34:
                    return "Пуск АПВ 2";
                case 36:
                    return "АПВ 1 неуспешное";
                case 37:
                    return "АПВ 1 успешное";
                case 38:
                    return "АПВ 2 неуспешное";
                case 39:
                    return "АПВ 2 успешное";
                case 40:
                    return "Пуск АВР";
                case 42:
                    return "Отключение ВВ по АВР";
                case 43:
                    return "Включение СВ по АВР";
                case 45:
                    return "Пуск ВНР";
                case 47:
                    return "Включение по ВНР";
                case 48:
                    return "Отключение СВ по ВНР";
                case 50:
                    return "Неуспешное ВНР";
                case 51:
                    return "Команда оперативного включения";
                case 52:
                    return "Команда оперативного отключения";
                case 55:
                    return "Включение выключателя";
                case 57:
                    return "Неуспешная попытка включения";
                case 59:
                    return "Отключение выключателя";
                case 63:
                    return "Аварийное отключение";
                case 65:
                    return "Неисправность выключателя";
                case 66:
                    return "Авария шинки питания";
                case 67:
                    return "Пружина не заведена";
                case 68:
                    return "Неисправность цепей управления";
                case 70:
                    return "Неуспешное включение";
                case 71:
                    return "Неуспешное отключение";
                case 72:
                    return "Аварийная сигнализация";
                case 88:
                    return "Предупредительная сигнализация";
                default:
                    return "Код " + id.ToString() + "";
            }
        }
        /// <summary>
        /// Copies the register blocks of a web reply into RegDataR at the addresses they name. Each
        /// block gives a hexadecimal start address, a quantity and a list of nullable values. A
        /// block stops being copied at the first address outside the array, and the loop then moves
        /// on to the next block. The data list must hold at least quantity entries.
        /// </summary>
        public static void ReceiveWebData(ResponseJson_getRegisters resultRegisters, ref ushort[] RegDataR)
        {
            foreach (var items in resultRegisters.result.shadow.registers)
            {
                // The start address is parsed as base 16, so "0100" becomes register 256. A string
                // that does not parse as hex throws here.
                int startAddr = Convert.ToInt32(items.start, 16);

                for (int i = 0; i < items.quantity; i++)
                {
                    // Rejects negative addresses as well as addresses past the end. A hex string
                    // with the top bit set, such as "FFFFFFFF", parses to a negative int.
                    if (startAddr + i < 0 || startAddr + i >= RegDataR.Length)
                        break;

                    // Missing values are written back as 0 into the reply object itself, so the
                    // caller's copy of the block is changed too.
                    if (!items.data[i].HasValue)
                    {
                        items.data[i] = (ushort)0;
                    }

                    // The cast is safe at this point because every null entry has just been
                    // replaced with 0.
                    RegDataR[startAddr + i] = (ushort)items.data[i];
                }
            }
        }
        /// <summary>
        /// Decodes a Modbus TCP response frame into RegDataR, starting at addrData. In that frame
        /// the 7-byte MBAP header is followed by the function code at byte 7, the byte count at
        /// byte 8 and the payload from byte 9. cWord is used only for coils and discrete inputs,
        /// where it is the number of bits to unpack. The register cases take their count from the
        /// byte count in the frame instead.
        /// </summary>
        public static void ReceiveDataTCP(KIWIMonitor.Modbus.MB_Functions mB_Functions, ushort addrData, byte[] data, ref ushort[] RegDataR, int cWord)
        {
            switch (mB_Functions)
            {
                case KIWIMonitor.Modbus.MB_Functions.MB_FC_READ_COILS://0x01
                case KIWIMonitor.Modbus.MB_Functions.MB_FC_READ_DISCRETE_INPUT://0x02
                    {
                        int startAddr = addrData;
                        {
                            int k = 0;
                            for (k = 0; k < cWord; k++)
                            {
                                // Stops at the first bit whose payload byte is missing from the
                                // frame, or whose target address is past the end of RegDataR.
                                if (9 + (byte)(k / 8) >= data.Length || startAddr + k >= RegDataR.Length)
                                    break;
                                // Bits are packed least-significant first, so bit k lives in byte
                                // 9 + k/8 at position k % 8. For example, k = 10 reads data[10],
                                // shifts it right by 2 and keeps bit 0. Each bit is stored as a 0
                                // or 1 in its own array word.
                                ushort q1 = (ushort)((ushort)(data[9 + (byte)(k / 8)]) >> (k % 8));
                                RegDataR[startAddr + k] = (ushort)(q1 & 0x0001);
                            }
                        }
                    }
                    break;
                case KIWIMonitor.Modbus.MB_Functions.MB_FC_READ_REGISTERS://0x03
                case KIWIMonitor.Modbus.MB_Functions.MB_FC_READ_INPUT_REGISTER:
                    {
                        int startAddr = addrData;
                        {
                            // The byte count halved gives the number of 16-bit registers, so a
                            // count of 6 means 3 registers. The frame must hold at least 9 bytes
                            // for this read to work.
                            byte n = (byte)(data[8] >> 1);
                            int j = 0;
                            for (j = 0; j < n; j++)
                            {
                                // Each register is big-endian: the high byte comes first. For
                                // example, bytes 0x01 0x02 give 0x0102 = 258. A register whose low
                                // byte lies beyond the array is skipped rather than read, and both
                                // limits only tighten as j grows.
                                if (data.Length > 10 + j * 2 && startAddr + j < RegDataR.Length)
                                    RegDataR[startAddr + j] = (ushort)(data[9 + j * 2] * 0x100 + data[10 + j * 2]);
                            }
                        }
                    }
                    break;
                // Any other function code, write echoes included, is decoded as if it were a
                // register read, using the same byte-count and payload layout.
                default:
                    {
                        int startAddr = addrData;
                        {
                            byte n = (byte)(data[8] >> 1);
                            int j = 0;
                            for (j = 0; j < n; j++)
                            {
                                if (data.Length <= 10 + j * 2 || startAddr + j >= RegDataR.Length)
                                    break;
                                RegDataR[startAddr + j] = (ushort)(data[9 + j * 2] * 0x100 + data[10 + j * 2]);
                            }
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Decodes a Modbus RTU response frame into RegDataR the same way ReceiveDataTCP does,
        /// using RTU offsets. In an RTU frame the slave address is at byte 0, the function code at
        /// byte 1 and the byte count at byte 2, with the payload from byte 3. The trailing CRC is
        /// neither checked nor stripped here, so the length guards only protect array bounds.
        /// </summary>
        public static void ReceiveDataRTU(KIWIMonitor.Modbus.MB_Functions mB_Functions, ushort addrData, byte[] data, ref ushort[] RegDataR, int cWord)
        {
            switch (mB_Functions)
            {
                case KIWIMonitor.Modbus.MB_Functions.MB_FC_READ_COILS://0x01
                case KIWIMonitor.Modbus.MB_Functions.MB_FC_READ_DISCRETE_INPUT://0x02
                    {
                        int startAddr = addrData;
                        {
                            int k = 0;
                            for (k = 0; k < cWord; k++)
                            {
                                // This uses the same least-significant-first bit unpacking as the
                                // TCP path, shifted to payload byte 3 + k/8. For example, k = 9
                                // reads bit 1 of data[4].
                                if (3 + (byte)(k / 8) >= data.Length || startAddr + k >= RegDataR.Length)
                                    break;
                                ushort q1 = (ushort)((ushort)(data[3 + (byte)(k / 8)]) >> (k % 8));
                                RegDataR[startAddr + k] = (ushort)(q1 & 0x0001);
                            }
                        }
                    }
                    break;
                case KIWIMonitor.Modbus.MB_Functions.MB_FC_READ_REGISTERS://0x03
                case KIWIMonitor.Modbus.MB_Functions.MB_FC_READ_INPUT_REGISTER:
                    {
                        int startAddr = addrData;
                        {
                            // Register count = byte count / 2. The frame must have at least 3
                            // bytes so that the byte count can be read.
                            byte n = (byte)(data[2] >> 1);
                            int j = 0;
                            for (j = 0; j < n; j++)
                            {
                                // Stops before reading a low byte that is not in the frame, or
                                // writing past RegDataR.
                                if (data.Length <= 4 + j * 2 || startAddr + j >= RegDataR.Length)
                                    break;
                                // Each register is assembled big-endian, so bytes 0x00 0x2A give
                                // 42.
                                RegDataR[startAddr + j] = (ushort)(data[3 + j * 2] * 0x100 + data[4 + j * 2]);
                            }
                        }
                    }
                    break;
                default:
                    {
                        int startAddr = addrData;
                        {
                            // The fallback case for other function codes repeats the register
                            // decoding exactly.
                            byte n = (byte)(data[2] >> 1);
                            int j = 0;
                            for (j = 0; j < n; j++)
                            {
                                if (data.Length <= 4 + j * 2 || startAddr + j >= RegDataR.Length)
                                    break;
                                RegDataR[startAddr + j] = (ushort)(data[3 + j * 2] * 0x100 + data[4 + j * 2]);
                            }
                        }
                    }
                    break;
            }
        }
        /*Соединение по TCP-IP*/
        internal void ConnectTCPWithParams(PortItem port, uint addrMb)
        {
            // Does nothing unless the port is configured for TCP. The Exchange is kept only in a
            // local variable here, while the serial path stores it in port.exchange.
            if (port.Protocol == "TCP")
            {
                Exchange exchange = new Exchange(port, addrMb);
                exchange.StartThreadRead(port);
                // The port is marked open right after StartThreadRead returns; no result of the
                // start is checked first.
                port.OpenState = true;
            }
        }
        /*Соединение по WEB*/
        private void ConnectWebWithParams(PortItem port, uint addrMb)
        {
            // Only WEB ports are handled here. Unlike the TCP path, OpenState is left unchanged.
            if (port.Protocol == "WEB")
            {
                Exchange exchange = new Exchange(port, addrMb);
                exchange.StartThreadRead(port);
            }
        }
        /*Соединение по Serial Port*/
        internal void ConnectSerialWithParams(PortItem port, uint addrMb)
        {
            // The numbered label texts in these log lines mark how far the connection sequence
            // got, so a stalled step can be found in the log.
            Utils.AddLogRecord("RTU порт " + port.serialport.PortName + " метка 4_4");

            if (port.Protocol == "RTU")
            {
                // The name and baud rate from the port settings must be copied onto the SerialPort
                // object before opening it, because the open call reads them back from that
                // object.
                port.serialport.PortName = port.Port; /*COM-port name*/
                port.serialport.BaudRate = port.BaudRate; /*COM-port baudrate*/

                Utils.AddLogRecord("RTU порт " + port.serialport.PortName + " метка 4_5");

                // If opening fails, every open flag is cleared, the port's Group is reset to 0 and
                // the user is told which COM port failed. No Exchange is created in that case.
                if (!ComPortHelper.open(port.serialport.PortName, port.serialport, port.serialport.BaudRate))
                {
                    Utils.AddLogRecord("RTU порт " + port.serialport.PortName + " метка 4_6");

                    port.OpenState = false;
                    port.OpenStateExchange = false;
                    port.Group = 0;
                    MessageBox.Show("Не удалось открыть COM-порт: " + port.serialport.PortName + "!", "Ошибка!");
                }
                else
                {
                    Utils.AddLogRecord("RTU порт " + port.serialport.PortName + " метка 4_6");

                    // Bytes that are already waiting in the input buffer are dropped, so they
                    // cannot be taken as the first reply of the new exchange.
                    port.serialport.DiscardInBuffer();
                    Utils.AddLogRecord("RTU порт " + port.serialport.PortName + " метка 4_7");

                    port.OpenState = true;
                    port.OpenStateExchange = true;

                    Modbus.Modbus mbSerial = new Modbus.Modbus();
                    Utils.AddLogRecord("RTU порт " + port.serialport.PortName + " метка 4_8");

                    // Sets the window-wide addrData field before the exchange is created and
                    // started.
                    addrData = 0x0100;

                    Utils.AddLogRecord("RTU порт " + port.serialport.PortName + " метка 4_9");
                    // The Exchange is stored on the port, so later code can reach the running
                    // exchange through port.exchange.
                    port.exchange = new Exchange(port, addrMb);
                    Utils.AddLogRecord("RTU порт " + port.serialport.PortName + " метка 4_10");
                    port.exchange.StartThreadRead(port);
                    Utils.AddLogRecord("RTU порт " + port.serialport.PortName + " метка 4_11");
                    Utils.AddLogRecord("RTU порт " + port.serialport.PortName + " метка 4_12");
                }
            }
            else return;
        }
        /// <summary>
        /// Formats bytes as lowercase two-digit hex separated by single spaces, with no trailing
        /// space. For example, {0x01, 0xAB} gives "01 ab". The array must have at least one
        /// element, because the last element is always written after the loop.
        /// </summary>
        public static string ByteArrayToString(byte[] array)
        {
            StringBuilder hex = new StringBuilder();

            // The loop stops one short of the end so that the last byte can be written without a
            // separator.
            for (int i = 0; i < array.Length - 1; i++)
            {
                hex.AppendFormat("{0:x2} ", array[i]);
            }
            hex.AppendFormat("{0:x2}", array[array.Length - 1]);

            return hex.ToString();
        }
        /// <summary>
        /// Formats ushort values as lowercase hex separated by spaces. "x2" sets only a minimum
        /// width: 0x0A gives "0a", while 0x1234 gives "1234", so the fields are not of equal width.
        /// As with the byte version, the array must not be empty.
        /// </summary>
        public static string UshortArrayToString(ushort[] array)
        {
            StringBuilder hex = new StringBuilder();

            for (int i = 0; i < array.Length - 1; i++)
            {
                hex.AppendFormat("{0:x2} ", array[i]);
            }
            hex.AppendFormat("{0:x2}", array[array.Length - 1]);

            return hex.ToString();
        }

        /// <summary>
        /// Command binding for starting monitoring; it hands off to StartMonitoring.
        /// </summary>
        private void StartMonitoring_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            StartMonitoring();
        }
        /// <summary>
        /// Thread callback that re-enables both editors. The argument is not used. The control
        /// changes are queued on the Dispatcher because WPF controls may be touched only from their
        /// own UI thread.
        /// </summary>
        private void CheckDiagramThread(object arg)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
            {
                MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;
                mainWindow.DeviceEditor.IsEnabled = true;
                mainWindow.PropertyEditor.IsEnabled = true;
            }));

        }
        private void UploadToDevice_Enabled(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // The upload command is allowed only when a device is selected and that device's Name
            // is not empty.
            if (_project.SelectedDevice != null)
            {
                e.CanExecute = (!(_project.SelectedDevice.Name.Length == 0));
            }
            else
            {
                e.CanExecute = false;
            }
        }
        /// <summary>
        /// Locks both editors before starting the upload thread. UploadToDeviceThread unlocks them
        /// again when it finishes, so the user cannot edit while the upload progresses.
        /// </summary>
        private void UploadToDevice_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;
            mainWindow.DeviceEditor.IsEnabled = false;
            mainWindow.PropertyEditor.IsEnabled = false;
            // The thread is started without being added to the threads collection, so
            // Window_Closing does not abort it.
            System.Threading.Thread thread = new System.Threading.Thread(UploadToDeviceThread);
            thread.Start();
        }

        /// <summary>
        /// Runs on a worker thread. Ten times it waits 500 ms and queues a +10 step on the progress
        /// bar, so the bar rises by 100 in total over about five seconds. The bar is not reset
        /// first, so the steps add to whatever value it already has.
        /// </summary>
        private void UploadToDeviceThread()
        {
            for (int i = 0; i < 10; i++)
            {
                System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(500));
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;
                    // The progress bar may be changed only on the UI thread, which is why each
                    // step is queued through BeginInvoke instead of being set directly.
                    mainWindow.MainProgressBar.Value += 10;
                }));
            }
            // This is queued after the last progress step at the same priority, so the editors
            // come back only after all ten increments have run.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
            {
                MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;
                mainWindow.DeviceEditor.IsEnabled = true;
                mainWindow.PropertyEditor.IsEnabled = true;
            }));
        }

        /// <summary>
        /// When the window closes with unsaved changes, the user gets the save prompt first. The
        /// close is cancelled if Save_Executed returns false. Otherwise, and also when there are no
        /// changes, every thread in threads is aborted, a cmd.exe process deletes the scheduled
        /// task KIWI-Monitor\KIWI-Monitor, and the application shuts down.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_project.HasUnsavedChanges)
            {
                // Save_Executed(true) reports whether closing may go on. Its result is inverted to
                // fill e.Cancel, so false keeps the window open.
                e.Cancel = !Save_Executed(true);
                if (!e.Cancel)
                {
                    foreach (System.Threading.Thread item in threads)
                    {
                        item.Abort();
                    }
                    // schtasks is started and not waited for, so shutdown goes ahead whether or
                    // not the task deletion succeeds.
                    System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
                    psi.FileName = "cmd.exe";
                    psi.Arguments = "/C schtasks /delete  /F /TN KIWI-Monitor\\KIWI-Monitor ";
                    System.Diagnostics.Process.Start(psi);
                    System.Windows.Application.Current.Shutdown();
                }
            }
            else
            {
                // This is the same cleanup as the saved branch. Any change to the shutdown steps
                // has to be made in both places.
                foreach (System.Threading.Thread item in threads)
                {
                    item.Abort();
                }
                System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
                psi.FileName = "cmd.exe";
                psi.Arguments = "/C schtasks /delete  /F /TN KIWI-Monitor\\KIWI-Monitor ";
                System.Diagnostics.Process.Start(psi);
                System.Windows.Application.Current.Shutdown();
            }
        }

        private void ShowAboutDialog_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            var Dlg = new Dialogs.AboutDialog();
            var asm = System.Reflection.Assembly.GetExecutingAssembly();
            // The version string shows the executing assembly's version, in its four-part
            // Major.Minor.Build.Revision form.
            Dlg.VersionString.Text = $"Версия {asm.GetName().Version.ToString()}";
            Dlg.ShowDialog();
        }

        /// <summary>
        /// A preview handler, so it runs for every mouse press anywhere in the window before child
        /// controls see it. Any click closes an open floating property window and drops the
        /// reference to it. Then, in paste mode, the same click ends the paste.
        /// </summary>
        private void MainWindow_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (_backgroundPropertiesFloatingWindow != null)
            {
                _backgroundPropertiesFloatingWindow.Close();
                _backgroundPropertiesFloatingWindow = null;
            }
            if (_elementPropertiesFloatingWindow != null)
            {
                _elementPropertiesFloatingWindow.Close();
                _elementPropertiesFloatingWindow = null;
            }

            if (Mode == EditorMode.PasteMode)
            {
                // The paste happens only when the press lands directly on the canvas and not on an
                // element over it. The click point is set first because Paste reads it from
                // CurrentDiagram.
                if (CurrentEditor.DiagramEditorZoomBox.EditorCanvas.IsMouseDirectlyOver)
                {
                    CurrentDiagram.MouseClickPoint = e.GetPosition(CurrentEditor.DiagramEditorZoomBox.EditorCanvas);
                    CurrentDiagram.Paste();
                }

                // The preview is removed and selection mode restored whatever was clicked, so
                // clicking outside the canvas cancels the paste.
                CurrentDiagram.DeletePastePreview();
                Mode = EditorMode.SelectionMode;
            }
        }

        /// <summary>
        /// Escape cancels a pending paste in the same way a click outside the canvas does.
        /// </summary>
        private void MainWindow_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                if (Mode == EditorMode.PasteMode)
                {
                    CurrentDiagram.DeletePastePreview();
                    Mode = EditorMode.SelectionMode;
                    // The key is marked handled only when a paste was cancelled. In any other
                    // mode, Escape goes on to the other handlers.
                    e.Handled = true;
                }
            }
        }

        private void Debug_Click(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Opens the floating attribute editor for the device bound to the clicked button, but only
        /// in editor mode. Outside editor mode it shows a message and returns before anything else
        /// runs.
        /// </summary>
        private void BtnEditDevice_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!((MainWindow)System.Windows.Application.Current.MainWindow).currdata.IsEditorMode)//Убираем вызов при нажатии на редактировать не в режиме редактировани
            { System.Windows.MessageBox.Show("Не включен режим редактирования"); return; }
            if (((MainWindow)System.Windows.Application.Current.MainWindow).currdata.IsEditorMode == true)
            {
                // The device comes from the button's DataContext, which means the button sits
                // inside a templated item bound to a DeviceItem. Any other context returns early,
                // so UpdateAllPortsState is skipped.
                var deviceItem = (sender as FrameworkElement).DataContext as DeviceItem;
                if (deviceItem == null) return;
                ShowFloatingDeviceAttributeEditor.Execute(deviceItem, null);
                _project.HasUnsavedChanges = true;
            }
            // UpdateAllPortsState is reached only in editor mode and only after the editor command
            // has run.
            UpdateAllPortsState();
        }
        /// <summary>
        /// Expands every Expander inside the first ListView found below the command's sender.
        /// </summary>
        private void ListViewExpandAll_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // The search starts from the sender, so the command has to be raised from an element
            // that contains the target ListView.
            var list = Helpers.Utils.GetFirstChildren<ListView>(sender as DependencyObject);
            foreach (var item in Helpers.Utils.GetChildrens<Expander>(list))
            {
                item.IsExpanded = true;
            }
        }
    }
}
