using System;
using System.IO.Ports;

namespace DBHelper
{
    /// <summary>
    /// Department codes. Values are fixed and not consecutive.
    /// </summary>
    public enum DEPARTMENTS
    {
        ID_DEP_0 	= 0x0000,
        ID_DEP_1 	= 0x0001,
        ID_DEP_OTK  = 0x0006,
    }

    /// <summary>
    /// Types of factory file for the device. The numeric values are part of the format and must not
    /// be reordered.
    /// </summary>
    public enum FileType
    {
        LYUTIK_FIRMWARE		= 0,			// Формат *.blf	-- чистая прошивка
        LYUTIK_BOOTLOADER	= 1,			// Формат *.blf	-- начальный загрузчик
        LYUTIK_CONFIG 		= 2,			// Формат *.cdf	-- интеллектуальная конфигурация с завода
    }

    /// <summary>
    /// Kinds of test statistics. A functional test and a megger reading are kept as separate types.
    /// </summary>
    public enum STATISTIC_TYPE              // типы статистики
    {
        FUNCTIONAL_TEST                     = 0,
        MEGGER                              = 1,
    }

    /// <summary>
    /// Codes for factory test steps, in the range 122 to 139. The numbers are fixed codes, so new
    /// entries need new values rather than a reordering.
    /// </summary>
    public enum UserAction
    {
        // функциональная проверка (генерируемые шкафом события на второй стадии)
        WRITE_SERIAL_NUM    = 122,          ///< действие - запись серийного номера
        WRITE_BOOTLOADER    = 123,          ///< действие - запись отдельного загрузчика
        WRITE_FIRMWARE      = 124,          ///< действие - запись отдельной прошивки

        SELF_DIAG           = 125,          ///< действие - плата в режиме самодиагностики
        ANALOG_COEFF        = 126,          ///< действие - корректировка коэффициентов входов
        BINARY_INPUT        = 127,          ///< действие - опрос дискретных входов
        BINARY_OUTPUT       = 128,          ///< действие - подача `1` на дискретные выходы и ток/напряжение на аналоговые
        CAN                 = 129,          ///< действие - проверка CAN
        RS485               = 130,          ///< действие - проверка СОМ-порта
        USB                 = 131,          ///< действие - проверка Mini-USB
        POWER_SUPPLY        = 132,          ///< действие - проверка источника питания
        WD                  = 133,          ///< действие - проверка watch-dog'а
        LED                 = 134,          ///< действие - проверка SVETODIODI
        BLINKER             = 135,          ///< действие - проверка BLINKER
        KEYBOARD            = 136,          ///< действие - проверка КНОПОК

        SETTING             = 137,          ///< действие - заводская настройка
        FINISH              = 138,          ///< действие - завершение операции

        MEGGER              = 139,          ///< действие - снятие показаний с мегаомметра
    }

    /// <summary>
    /// Operator record (table oper).
    /// </summary>
    public class UserInfo
    {
        public int ID_OPER { get; set; }
        public int ID_DEP { get; set; }
        public string Login { get; set; }
        public string SurnameAndName { get; set; }
    }

    /// <summary>
    /// Operator statistics summed over a period (table stat).
    /// </summary>
    public class UserStatistic
    {
        public int seconds_total;
        public int seconds_idle;
        public int cnt_test;
        public int cnt_err_test;
        public int cnt_device;
    }

    /// <summary>
    /// One test session of a device: who started it and when.
    /// </summary>
    public class TestSession
    {
        public int IdOper { get; }
        public string UserName { get; }
        public DateTime DateTime { get; }

        public TestSession(int idOper, string userName, DateTime dateTime)
        {
            IdOper = idOper;
            UserName = userName;
            DateTime = dateTime;
        }
    }

    /// <summary>
    /// Factory record of a device (table dev).
    /// </summary>
    public class DeviceInfo
    {
        public int Id { get; set; }
        public string SoftwareVersion { get; set; }
        public DateTime ProductionDate { get; set; }
    }
}
