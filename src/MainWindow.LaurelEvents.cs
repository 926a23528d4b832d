/*
 * Turns device event records into Russian display text through two static helpers that use no
 * instance state, so they can be called in any order. getMessageDescriptionLAUREL tests the event
 * id in an if/else chain and, for many ids, a switch on its integer parameters. It returns a
 * message, or the id as decimal text when nothing matches. GetEventByCode scans a string of flag
 * characters. For each '1' it picks a caption from a table chosen by the device's name string and
 * joins the captions with line breaks.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using MySql.Data.MySqlClient;

namespace KIWIMonitor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        #region Переменные
        /// <summary> Массив с данными последних принятых посылок </summary>
        private byte[] data;
        #endregion
        /// <summary>
        /// Parameters are read by fixed index with no length check, so for each id the caller must
        /// supply as many elements as that branch reads: up to three for id 39, two for ids 3, 25
        /// and 38. A null or shorter array throws. Ids with no branch, such as 10, 11, 14 or 20,
        /// end at the final return and come back as the id text.
        /// </summary>
        public static string getMessageDescriptionLAUREL(int id, int[] data)
        {
            // Device events
            if (id == 0) return $"Включение «LAUREL»";
            else if (id == 1)
            {
                // data[0] selects the power source: 0 is mains and 1 is USB. Any other value still
                // returns the power-mode text with an X placeholder rather than the id.
                switch (data[0])
                {
                    case 0: return $"Режим питания «от сети»";
                    case 1: return $"Режим питания «от USB»";
                    default: return $"Режим питания «X»";
                }
            }
            else if (id == 2)
            {
                switch (data[0])
                {
                    // data[0] names the storage that was restored: 0 for MCU flash, 1 for NAND
                    // flash, and a placeholder for anything else.
                    case 0: return $"Восстановление хранилища MCU FLASH после сбоя";
                    case 1: return $"Восстановление хранилища NAND FLASH после сбоя";
                    default: return $"Восстановление хранилища (X) после сбоя";
                }
            }
            else if (id == 3)
            {
                // data[0] selects the signal kind (0..4), and data[1] is an index printed in
                // brackets, accepted only below 32. For example, {2, 5} gives the ЛЗШ text with
                // [5], while {2, 32} leaves the switch without a message.
                switch (data[0])
                {
                    case 0:
                        if (data[1] < 32) return $"НЕРВ - УРОВ сраб. [{ data[1].ToString() }]";
                        // break instead of return sends an out-of-range index to the id fallback
                        // just after the switch.
                        break;
                    case 1:
                        if (data[1] < 32) return $"НЕРВ - Пуск ЗДЗ по I [{ data[1].ToString() }]";
                        break;
                    case 2:
                        if (data[1] < 32) return $"НЕРВ - ЛЗШ датчик [{ data[1].ToString() }]";
                        break;
                    case 3:
                        if (data[1] < 32) return $"НЕРВ - АВР на вкл. СВ [{ data[1].ToString() }]";
                        break;
                    case 4:
                        if (data[1] < 32) return $"НЕРВ - ВНР на откл. СВ [{ data[1].ToString() }]";
                        break;
                }
                // Reached when data[0] is outside 0..4 or data[1] is 32 or more; returns "3".
                return id.ToString();
            }
            else if (id == 4) return $"«LAUREL» готов";
            else if (id == 5) return $"USB кабель подключен";
            else if (id == 6) return $"USB кабель отключен";
            else if (id == 7) return $"Сбой тактового генератора";
            else if (id == 8)
            {
                // Access levels run from 0 (full access) to 4 (read only); any other value returns
                // "8". The id 9 switch below uses the same numbering, so the two must change
                // together.
                switch (data[0])
                {
                    case 0: return $"Уровень доступа «полный доступ» активирован";
                    case 1: return $"Уровень доступа «наладчик РЗА» активирован";
                    case 2: return $"Уровень доступа «инженер РЗА» активирован";
                    case 3: return $"Уровень доступа «оперативный персонал» активирован";
                    case 4: return $"Уровень доступа «только чтение» активирован";
                    default: return id.ToString();
                }
            }
            else if (id == 9)
            {
                // Same level numbering as the activation switch above; an unknown level returns
                // "9".
                switch (data[0])
                {
                    case 0: return $"Уровень доступа «полный доступ» деактивирован";
                    case 1: return $"Уровень доступа «наладчик РЗА» деактивирован";
                    case 2: return $"Уровень доступа «инженер РЗА» деактивирован";
                    case 3: return $"Уровень доступа «оперативный персонал» деактивирован";
                    case 4: return $"Уровень доступа «только чтение» деактивирован";
                    default: return id.ToString();
                }
            }
            else if (id == 12) return $"Изменение уставок из KIWI";
            else if (id == 13) return $"Изменение уставок из АСУ";
            else if (id == 15)
            {
                // data[0] is a fault code. The comment lines group codes by device family. Codes
                // with no case (0, 2, 9–12, 29, 31 and 37) and any value above 41 return "15".
                switch (data[0])
                {
                    case 1: return $"Неисправность «LAUREL» (Неисправность АЦП МК)";
                    case 3: return $"Неисправность «LAUREL» (Неисправность CAN)";
                    case 4: return $"Неисправность «LAUREL» (Неисправность кварцевого резонатора)";
                    case 5: return $"Неисправность «LAUREL» (Неисправность чипа памяти NAND)";
                    case 6: return $"Неисправность «LAUREL» (6-Неисправность часов реального времени)";
                    case 7: return $"Неисправность «LAUREL» (Структура параметров калибровки не соответствует версии микропрограммы)";
                    case 8: return $"Неисправность «LAUREL» (Параметры калибровки не заданы)";
                    case 13: return $"Неисправность «LAUREL» (Неисправность НЕРВ)";
                    case 14: return $"Неисправность «LAUREL» (Дата/время некорректные)";
                    case 15: return $"Неисправность «LAUREL» (Ошибка контрольной суммы хранилища уставок)";
                    case 16: return $"Неисправность «LAUREL» (Структура хранилища уставок или файловой системы не соответствует версии микропрограммы)";
                    case 17: return $"Неисправность «LAUREL» (Неисправность системы хранения счетчиков)";
                    case 18: return $"Неисправность «LAUREL» (Заводские настройки не заданы пользователем)";
                    case 19: return $"Неисправность «LAUREL» (Ионистр поврежден, или емкость не соответствует допустимой)";
                    //КЛ
                    case 20: return $"Неисправность «LAUREL» (Неисправность датчика температуры АБ)";
                    case 21: return $"Неисправность «LAUREL» (Неисправность датчика температуры МК)";
                    case 22: return $"Неисправность «LAUREL» (Неисправность датчика температуры транзисторов)";
                    case 23: return $"Неисправность «LAUREL» (Неисправность датчика температуры диодов)";
                    case 24: return $"Неисправность «LAUREL» (Неисправность Uвход)";
                    case 25: return $"Неисправность «LAUREL» (Неисправность Uвход_выпр)";
                    case 26: return $"Неисправность «LAUREL» (Неисправность Uаб)";
                    case 27: return $"Неисправность «LAUREL» (Неисправность Uвзу)";
                    case 28: return $"Неисправность «LAUREL» (Неисправность Iвзу.груб)";
                    //УЗТ
                    case 30: return $"Неисправность «LAUREL» (Неисправность БП 12В)";
                    //БЗП-03
                    case 32: return $"Неисправность «LAUREL» (Неисправность БП 5В)";
                    case 33: return $"Неисправность «LAUREL» (Неисправность питания 5В)";
                    case 34: return $"Неисправность «LAUREL» (Неисправность питания 3.3В)";
                    case 35: return $"Неисправность «LAUREL» (Неисправность питания 24В)";
                    case 36: return $"Неисправность «LAUREL» (Неисправность ООС по U)";
                    //США-01 или ИП220
                    case 38: return $"Неисправность «LAUREL» (Неисправность диодного моста)";
                    case 39: return $"Неисправность «LAUREL» (Неисправность АЦП/ЦАП U)";
                    case 40: return $"Неисправность «LAUREL» (Неисправность АЦП/ЦАП I)";
                    case 41: return $"Неисправность «LAUREL» (Неисправность вентилятора)";
                    // The interpolated string holds only the id, so this gives the same "15" as a
                    // plain id.ToString().
                    default: return $"{id.ToString()}";
                }
            }
            else if (id == 16) return $"Ошибка записи уставок";
            else if (id == 17)
            {
                // Network fault subtypes 1..7; 0 or any other value returns "17".
                switch (data[0])
                {
                    case 1: return $"Неисправность НЕРВ (НЕРВ - неизвестное устройство в сети)";
                    case 2: return $"Неисправность НЕРВ (НЕРВ - несконфигурированное устройство в сети)";
                    case 3: return $"Неисправность НЕРВ (НЕРВ - потеря устройства в сети)";
                    case 4: return $"Неисправность НЕРВ (НЕРВ - в сети отсутствуют все подписчики типа ВВ (Ввод))";
                    case 5: return $"Неисправность НЕРВ (НЕРВ - в сети отсутствуют все издатели)";
                    case 6: return $"Неисправность НЕРВ (НЕРВ - нарушение обмена в сети)";
                    case 7: return $"Неисправность НЕРВ (НЕРВ - отсутствует конфигурация)";
                    default: return id.ToString();
                }
            }
            else if (id == 18) return $"Потеря питания 5 В";
            else if (id == 19)
            {
                // This switch has no default. A data[0] outside 0..2 leaves the if/else chain and
                // reaches the final return, giving "19".
                switch (data[0])
                {
                    case 0: return $"Выполнена заводская активация устройства";
                    case 1: return $"Выполнена активация устройства";
                    case 2: return $"Выполнен сброс активации устройства";
                }
            }
            else if (id == 21) return $"Кнопка Bluetooth нажата";
            else if (id == 22) return $"Кнопка ВЫКЛ нажата";
            else if (id == 23) return $"Кнопка СБРОС нажата";
            else if (id == 25)
            {
                // Same layout and the same below-32 index limit as id 3, but each text carries the
                // ОПРОБОВАНИЕ marker.
                switch (data[0])
                {
                    case 0:
                        if (data[1] < 32) return $"НЕРВ - ОПРОБОВАНИЕ - УРОВ сраб. [{ data[1].ToString() }]";
                        break;
                    case 1:
                        if (data[1] < 32) return $"НЕРВ - ОПРОБОВАНИЕ - Пуск ЗДЗ по I [{ data[1].ToString() }]";
                        break;
                    case 2:
                        if (data[1] < 32) return $"НЕРВ - ОПРОБОВАНИЕ - ЛЗШ датчик [{ data[1].ToString() }]";
                        break;
                    case 3:
                        if (data[1] < 32) return $"НЕРВ - ОПРОБОВАНИЕ - АВР на вкл. СВ [{ data[1].ToString() }]";
                        break;
                    case 4:
                        if (data[1] < 32) return $"НЕРВ - ОПРОБОВАНИЕ - ВНР на откл. СВ [{ data[1].ToString() }]";
                        break;
                }
                // Reached for an unknown signal kind or an index of 32 or more; returns "25".
                return id.ToString();
            }
            else if (id == 29) return $"Устройство вне конфигурации [{data[0].ToString()}]";
            else if (id == 30) return $"Остановка диагностики НЕРВ устройства [{ data[0].ToString() }]";
            else if (id == 33)
            {
                // data[0] tells who changed the clock: 0 over the НЕРВ network, 1 the user; other
                // values give a generic text.
                switch (data[0])
                {
                    case 0: return $"Дата/время изменено пользователем по сети НЕРВ";
                    case 1: return $"Дата/время изменено пользователем";
                    default: return $"Дата/время изменено";
                }
            }
            else if (id == 34) return $"Ошибка CRC NAND";
            else if (id == 36) return $"Ошибка CRC NVMEM";
            else if (id == 37)
            {
                // Restart cause codes 0..4. An unlisted code still yields the generic restart text
                // instead of the id.
                switch (data[0])
                {
                    case 0: return $"Перезапуск (Неизвестная причина)";
                    case 1: return $"Перезапуск (Включение питания)";
                    case 2: return $"Перезапуск (Внешний сброс)";
                    case 3: return $"Перезапуск (Срабатывание сторожевого таймера)";
                    case 4: return $"Перезапуск (Программный рестарт)";
                    default: return $"Перезапуск";
                }
            }
            else if (id == 38) return $"Постоянная составляющая канала №{ data[0].ToString() } выше {data[1].ToString()}";
            else if (id == 39)
            {
                // data[0] carries the raw bits of a float. GetBytes(int) and ToSingle both use the
                // machine's byte order, so the bit pattern passes through unchanged; for example,
                // 1065353216 (0x3F800000) becomes 1.0.
                byte[] bytes = BitConverter.GetBytes(data[0]);
                float vref = BitConverter.ToSingle(bytes, 0);
                // vref is formatted with the current culture, so the decimal separator depends on
                // system settings. The bounds data[1] and data[2] are printed as plain integers.
                return $"Опорное напряжение АЦП1 { vref.ToString() } вне допустимых пределов [{ data[1].ToString() }..{ data[2].ToString() }]";
            }
            else if (id == 40) return $"Ресурс блинкера { data[0].ToString() } исчерпан ({ data[1].ToString() } переключений)";
            else if (id == 41) return $"Неисправность датчика температуры";
            else if (id == 42) return $"Ошибка CRC при инициализации региона { data[0].ToString() } NVMEM";
            else if (id == 44)
            {
                // Only 0 and 1 are described. There is no default, so other values fall through to
                // the final return and give "44".
                switch (data[0])
                {
                    case 0: return $"Неисправность ионистра (Снижение емкости)";
                    case 1: return $"Неисправность ионистра (Обрыв цепи заряда, отсутствие)";
                }
            }
            else if (id == 45)
            {
                // Time-source codes 0..6. Any other value falls through to the final return and
                // gives "45".
                switch (data[0])
                {
                    case 0: return $"Время восстановлено (RTC)";
                    case 1: return $"Время восстановлено (Дата производства блока)";
                    case 2: return $"Время восстановлено (Дата производства микропрограммы)";
                    case 3: return $"Время восстановлено (Энергонезависимая память)";
                    case 4: return $"Время восстановлено (Журнлы)";
                    case 5: return $"Время восстановлено (Копия энергонезависимой памяти в NAND)";
                    case 6: return $"Время восстановлено (Время зашитое в код ПО)";
                }
            }
            else if (id == 46)
            {
                // Operator command codes 0..32, grouped by device family in the comment lines.
                // Codes above 32 fall through to the final return and give "46".
                switch (data[0])
                {
                    case 0: return $"Оперативное включение из АСУ";
                    case 1: return $"Оперативное включение из KIWI";
                    case 2: return $"Оперативное отключение из АСУ";
                    case 3: return $"Оперативное отключение из KIWI";
                    case 4: return $"Съем сигнализации из АСУ";
                    case 5: return $"Съем сигнализации из KIWI";
                    case 6: return $"Режим функционального контроля включен";
                    case 7: return $"Режим функционального контроля выключен";
                    case 8: return $"Режим конфигурирования НЕРВ включен";
                    case 9: return $"Режим конфигурирования НЕРВ выключен";
                    case 10: return $"ФК LAUREL обновлен";
                    case 11: return $"ФК LAUREL - ошибка обновления";
                    case 12: return $"НЕРВ - конфигурация обновлена";
                    case 13: return $"НЕРВ - временная конфигурация обновлена";
                    case 14: return $"НЕРВ - сброс конфигурации";
                    case 15: return $"НЕРВ - отмена обновления конфигурации";
                    case 16: return $"НЕРВ - ошибка обновления конфигурации";
                    //БЗП-02
                    case 17: return $"Пуск осциллографа АСУ";
                    case 18: return $"Пуск осциллографа KIWI";
                    case 19: return $"ВЗ пуск АСУ";
                    case 20: return $"ВЗ пуск KIWI";
                    case 21: return $"ВЗ стоп АСУ";
                    case 22: return $"ВЗ стоп KIWI";
                    case 23: return $"Тест АБ пуск АСУ";
                    case 24: return $"Тест АБ пуск KIWI";
                    case 25: return $"Тест АБ стоп АСУ";
                    case 26: return $"Тест АБ стоп KIWI";
                    case 27: return $"Тест цепей АСУ";
                    case 28: return $"Тест цепей KIWI";
                    //УЗТ
                    case 29: return $"Останов выдачи мощности АСУ";
                    case 30: return $"Останов выдачи мощности KIWI";
                    case 31: return $"Пуск выдачи мощности АСУ";
                    case 32: return $"Пуск выдачи мощности KIWI";
                }
            }
            else if (id == 48) return $"Срабатывание дискретного входа №{ (data[0] + 1).ToString() }";
            else if (id == 49) return $"Возврат дискретного входа №{ (data[0] + 1).ToString() }";
            else if (id == 50) return $"Срабатывание реле №{ (data[0] + 1).ToString() }";
            else if (id == 51) return $"Возврат реле №{ (data[0] + 1).ToString() }";
            else if (id == 52) return $"Обновлено ПО устройства";
            // Final fallback for ids without a branch and for the switches without a default (ids
            // 19, 44, 45, 46). For example, id 10 returns "10". The branches for ids 48–51 just
            // above print data[0] + 1, so index 0 is shown as input or relay №1.
            return $"{id.ToString()}";
        }
        /// <summary>
        /// Each position i holding '1' in code selects caption i. For БЗП-01/02/03 and ЛАЙМ-Плюс
        /// the index is shifted by n pages of 16; for example, code "0101" with n = 1 reads entries
        /// 17 and 19. Other device names ignore n. A null code gives "Пусто"; an empty code or one
        /// without '1' gives an empty string.
        /// </summary>
        public static string GetEventByCode(StationElements.DeviceItem dev, string code, int n)
        {
            int i;
            // Accumulates the captions. Checking it for emptiness decides whether a CRLF separator
            // goes in before the next caption.
            string str1 = "";
            if (code != null)
            {
                // Only the character '1' counts as set; '0' or any other character is skipped.
                for (i = 0; i < code.Length; i++)
                {
                    if (code[i] == '1')
                    {
                        // Exact, case-sensitive match on the device name. A name with no case adds
                        // nothing for any flag.
                        switch (dev.DeviceNameString)
                        {
                            case "БЗП-01":
                                // The separator is appended before the bounds check. An index past
                                // the table therefore still adds CRLF, with no caption after it.
                                if (str1 != "") str1 += "\r\n";
                                // Index is i + n * 16; for example, i = 3 and n = 2 read entry 35.
                                // An index at or past the table length adds no caption.
                                if (StationElements.DeviceItem.cStatus_Captions01.Length > (i + n * 16)) str1 += $"{ StationElements.DeviceItem.cStatus_Captions01[i + n * 16] }";
                                break;
                            case "БЗП-02":
                                if (str1 != "") str1 += "\r\n";
                                if (StationElements.DeviceItem.cStatus_Captions02.Length > (i + n * 16)) str1 += $"{ StationElements.DeviceItem.cStatus_Captions02[i + n * 16] }";
                                break;
                            case "БЗП-03":
                                if (str1 != "") str1 += "\r\n";
                                if (StationElements.DeviceItem.cStatus_Captions03.Length > (i + n * 16)) str1 += $"{ StationElements.DeviceItem.cStatus_Captions03[i + n * 16] }";
                                break;
                            case "ЛАЙМ-Плюс":
                                if (str1 != "") str1 += "\r\n";
                                if (StationElements.DeviceItem.cStatus_CaptionsLimePlus.Length > (i + n * 16)) str1 += $"{ StationElements.DeviceItem.cStatus_CaptionsLimePlus[i + n * 16] }";
                                break;
                            case "LAUREL-12":
                                // Both the separator and the caption sit behind the same bound, so
                                // a separator is added only when a caption follows. Here the index
                                // is i alone.
                                if (StationElements.DeviceItem.cStatus_CaptionsLaurel.Length > i) if (str1 != "") str1 += "\r\n";
                                if (StationElements.DeviceItem.cStatus_CaptionsLaurel.Length > i)
                                    str1 += $"{ StationElements.DeviceItem.cStatus_CaptionsLaurel[i] }";
                                break;
                            case "Лютик":
                                if (str1 != "") str1 += "\r\n";
                                // The text for each set flag comes from getEventDescriptionLutic,
                                // with no bounds check in this method.
                                str1 += MainWindow.getEventDescriptionLutic(i);
                                break;
                            case "Алтей-ОЗТ":
                                if (str1 != "") str1 += "\r\n";
                                // Captions are prefixed with the bit index in brackets. Past the
                                // end of the table, the generic "Событие №i" text is used instead,
                                // so every set flag yields a line.
                                if (StationElements.DeviceItem.cStatus_CaptionsOZT.Length > i) str1 += $"[{i.ToString()}]{ StationElements.DeviceItem.cStatus_CaptionsOZT[i] }";
                                else str1 += $"Событие №{ i.ToString() }";
                                break;
                            case "Алтей-УЗТ":
                                if (str1 != "") str1 += "\r\n";
                                // Same bracketed-index and fallback scheme as Алтей-ОЗТ, using the
                                // УЗТ table.
                                if (StationElements.DeviceItem.cStatus_CaptionsUZT.Length > i) str1 += $"[{i.ToString()}]{ StationElements.DeviceItem.cStatus_CaptionsUZT[i] }";
                                else str1 += $"Событие №{ i.ToString() }";
                                break;
                            case "Алтей-БЗП":
                                if (str1 != "") str1 += "\r\n";
                                // Same scheme, using the БЗП table.
                                if (StationElements.DeviceItem.cStatus_CaptionsBZP.Length > i) str1 += $"[{i.ToString()}]{ StationElements.DeviceItem.cStatus_CaptionsBZP[i] }";
                                else str1 += $"Событие №{ i.ToString() }";
                                break;
                            case "Алтей-ПЛК":
                                if (str1 != "") str1 += "\r\n";
                                // Same scheme, using the ПЛК table.
                                if (StationElements.DeviceItem.cStatus_CaptionsPLK.Length > i) str1 += $"[{i.ToString()}]{ StationElements.DeviceItem.cStatus_CaptionsPLK[i] }";
                                else str1 += $"Событие №{ i.ToString() }";
                                break;
                        }
                    }
                }
            }
            else
                str1 = "Пусто";
            // Lines are joined with "\r\n", with no trailing separator except where the
            // page-indexed cases above add one before an out-of-range index.
            return str1;
        }
    }
}
