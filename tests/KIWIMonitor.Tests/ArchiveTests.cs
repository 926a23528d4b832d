/*
 * Integration tests that run DBHelper against a live MariaDB archive, each opening its own
 * connection and checking both return values and the rows its queries give back. The tests delete
 * nothing, so random GUIDs, serials, logins and barcodes keep them from clashing with rows left by
 * earlier runs, and lookups are narrowed to the test's own ids. Rows that DBHelper only reads are
 * inserted directly over its own connection by Exec. The last test covers emulate mode, where no
 * server is contacted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MySql.Data.MySqlClient;
using Xunit;
using Db = DBHelper.DBHelper;
using DBHelper;

namespace KIWIMonitor.Tests
{
    /// <summary>
    /// DBHelper against the MariaDB archive that tests/db-setup.sh loads with src/DBHelper/schema.sql.
    /// Server from KIWI_ARCHIVE_HOST / KIWI_ARCHIVE_PORT (default this machine, 127.0.0.1:3306).
    /// </summary>
    public class ArchiveTests
    {
        static readonly string Host = Environment.GetEnvironmentVariable("KIWI_ARCHIVE_HOST") ?? "127.0.0.1";
        /// <summary>
        /// A KIWI_ARCHIVE_PORT that is not a number makes this static initialiser throw, which
        /// fails every test in the class.
        /// </summary>
        static readonly int Port = int.Parse(Environment.GetEnvironmentVariable("KIWI_ARCHIVE_PORT") ?? "3306");
        static readonly Random Rnd = new Random();

        /// <summary>
        /// It asserts both Connect and IsConnect, so a missing server fails the test here rather
        /// than at some later call.
        /// </summary>
        static Db Open()
        {
            var db = new Db();
            Assert.True(db.Connect(Host, Port, "kiwi_archive", "kiwi", "kiwi"));
            Assert.True(db.IsConnect());
            return db;
        }

        // Rows the library reads but never writes (operators, barcodes, files), inserted with parameters.
        static long Exec(Db db, string sql, params object[] values)
        {
            // This reopens DBHelper's own connection if it is closed, so the insert reaches the
            // same server and database as the code under test.
            if (db.conn.State != ConnectionState.Open) db.conn.Open();
            var cmd = new MySqlCommand(sql, db.conn);
            // Parameters are named @p0, @p1 and so on, in the order of values, and must match the
            // placeholders written in sql.
            for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i]);
            cmd.ExecuteNonQuery();
            // This is the inserted row's auto-increment key, which AddOper casts to the operator
            // id; the other callers ignore it.
            return cmd.LastInsertedId;
        }

        /// <summary>
        /// Six random digits followed by the tick count modulo 100000, e.g. 123456 and ticks ending
        /// 54217 give "12345654217", which keeps logins and barcodes unique between runs.
        /// </summary>
        static string Uniq() => Rnd.Next(100000, 999999).ToString() + DateTime.Now.Ticks % 100000;

        /// <summary>
        /// Every operator gets the surname Иванов and department 6; the name may be null, which the
        /// user test relies on.
        /// </summary>
        static int AddOper(Db db, string login, string name) =>
            (int)Exec(db, "INSERT INTO oper(Login, Surname, Name, ID_Dep) VALUES(@p0, 'Иванов', @p1, 6)", login, name);

        [Fact]
        public void Archive_SchemeDeviceMetricRecord_WrittenFoundAndReadBack()
        {
            var db = Open();
            Guid s = Guid.NewGuid(), d = Guid.NewGuid(), m = Guid.NewGuid();
            long ts = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

            Assert.False(db.FindScheme(s, "Схема"));
            Assert.False(db.FindScheme(s));
            Assert.True(db.addScheme(s, "Схема"));
            Assert.True(db.FindScheme(s, "Схема"));
            // With a name given, FindScheme matches only when the stored name agrees too, so
            // "Новая" is not found until updateScheme renames the scheme.
            Assert.False(db.FindScheme(s, "Новая"));
            Assert.True(db.updateScheme(s, "Новая"));
            Assert.True(db.FindScheme(s, "Новая"));

            Assert.False(db.FindDevice(d));
            Assert.True(db.addDevice(d, "Ячейка 1", "ввод", s));
            Assert.True(db.FindDevice(d));
            // A device whose scheme is Guid.Empty must still be accepted.
            Assert.True(db.addDevice(Guid.NewGuid(), "Без схемы", "", Guid.Empty));

            Assert.False(db.FindMetric(m, "Ia", "А", d, "ток"));
            Assert.True(db.addMetric(m, "Ia", "А", d, "ток"));
            Assert.True(db.FindMetric(m, "Ia", "кА", d, "ток фазы A")); // found, and units/comment rewritten

            // Values are read back as decimals to three places, e.g. 1.23456 comes back as 1.235.
            Assert.True(db.addRecord(d, m, "Ia", 1.23456, ts, 0));
            Assert.True(db.addRecord(d, m, "Ia", 2.0005, ts + 1, 1));

            // A single row of the metric list carries the metric, device and scheme names, so it
            // shows both the renamed scheme and the units and comment that FindMetric rewrote.
            var row = db.getMetricList().Tables[0].Rows.Cast<DataRow>().Single(r => (Guid)r["mGuid"] == m);
            Assert.Equal(("Ia", "кА", "ток фазы A", "Ячейка 1", "ввод", "Новая", s),
                ((string)row["mName"], (string)row["mUnits"], (string)row["mComment"], (string)row["dName"],
                 (string)row["dComment"], (string)row["sName"], (Guid)row["sGuid"]));

            // The range ts-1..ts+2 covers both records, and the filter on this metric's mId drops
            // rows written by other tests.
            var rows = db.getJournal(ts - 1, ts + 2).Tables[0].Rows.Cast<DataRow>()
                .Where(r => Convert.ToInt32(r["mId"]) == Convert.ToInt32(row["mId"])).ToList();
            // The sequence is compared in order, so the journal must list the newer record, ts+1,
            // first.
            Assert.Equal(new[] { (ts + 1, 2.000m, 1), (ts, 1.235m, 0) },
                rows.Select(r => (Convert.ToInt64(r["TimeStamp"]), (decimal)r["mValue"], Convert.ToInt32(r["Reason"]))));
            Assert.All(rows, r => Assert.Equal(("Ячейка 1", "Новая", "Ia"), ((string)r["dName"], (string)r["sName"], (string)r["mName"])));
            Assert.Empty(db.getJournal(ts, ts + 1).Tables[0].Rows); // both ends exclusive
            // getJournalTable takes no time range, yet the newest record must still be in it.
            Assert.Contains(db.getJournalTable().Rows.Cast<DataRow>(), r => Convert.ToInt64(r["TimeStamp"]) == ts + 1);
        }

        [Fact]
        public void Archive_ReadsKeepTheConnection_ClosedOneFailsWritesFindSchemeReopens()
        {
            var db = Open();
            Guid s = Guid.NewGuid(), d = Guid.NewGuid(), m = Guid.NewGuid();
            Assert.True(db.addScheme(s, "S") && db.addDevice(d, "D", "", s) && db.addMetric(m, "U", "В", d, ""));

            db.getMetricList();
            db.getJournal(0, 1);
            Assert.True(db.IsConnect()); // the reads leave an open connection open
            // Writes succeed on the connection that the reads left open.
            Assert.True(db.addRecord(d, m, "U", 1, 1, 0));

            // After Disconnect, every write and FindDevice return false rather than reconnecting.
            db.Disconnect();
            Assert.False(db.IsConnect());
            Assert.False(db.addScheme(Guid.NewGuid(), "S2"));
            Assert.False(db.updateScheme(s, "S2"));
            Assert.False(db.addDevice(Guid.NewGuid(), "D2", "", s));
            Assert.False(db.addMetric(Guid.NewGuid(), "U2", "В", d, ""));
            Assert.False(db.addRecord(d, m, "U", 1, 1, 0));
            Assert.False(db.FindDevice(d));
            // FindScheme is the call that reopens the connection, and the IsConnect and FindMetric
            // checks after it depend on that; moving them above it changes what they see.
            Assert.True(db.FindScheme(s, "S"));
            Assert.True(db.IsConnect());
            Assert.True(db.FindMetric(m, "U", "В", d, ""));

            // A second Disconnect closes the reopened connection again, after which writes fail
            // once more.
            db.Disconnect();
            Assert.False(db.IsConnect());
            Assert.False(db.addScheme(Guid.NewGuid(), "S3"));
        }

        [Fact]
        public void Connect_WrongPassword_ReturnsFalse()
        {
            var db = new Db();
            // Only the password is wrong; Connect reports the failure as false rather than
            // throwing, and IsConnect stays false.
            Assert.False(db.Connect(Host, Port, "kiwi_archive", "kiwi", "wrong"));
            Assert.False(db.IsConnect());
        }

        [Fact]
        public void Users_ListedAndFoundById()
        {
            var db = Open();
            string login = "u" + Uniq();
            int id = AddOper(db, login, "Пётр");
            int idNoName = AddOper(db, login + "n", null);

            Assert.Contains(login, db.GetListUserLogins());
            var users = db.GetListUserInfo();
            Assert.Contains(users, u => u.ID_OPER == id && u.Login == login && u.SurnameAndName == "Иванов Пётр" && u.ID_DEP == 6);
            // For an operator with no name, SurnameAndName is the surname alone, with nothing
            // appended.
            Assert.Contains(users, u => u.ID_OPER == idNoName && u.SurnameAndName == "Иванов");
            var info = db.GetUserInfoById(id);
            Assert.Equal((login, "Иванов Пётр", 6), (info.Login, info.SurnameAndName, info.ID_DEP));
            // An unknown id gives null, not an empty user.
            Assert.Null(db.GetUserInfoById(-1));
        }

        [Fact]
        public void ServerDateTime_And_CheckDb()
        {
            var db = Open();
            // Both readings must be within a minute of this machine's clock, so the test expects
            // the server and test clocks to agree; true asks for UTC and false for local time.
            Assert.InRange(db.getServerDateTime(true), DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
            Assert.InRange(db.getServerDateTime(false), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            Assert.True(db.checkDb());
        }

        [Fact]
        public void Devices_AddUpdateInfoAndFreeSerial()
        {
            var db = Open();
            // Serials n, n+1 and n+3 are added, which leaves n+2 as a gap this test itself made.
            int n = Rnd.Next(1000000, 90000000);
            var made = new DateTime(2024, 5, 6, 7, 8, 9);
            foreach (int k in new[] { 0, 1, 3 })
                Assert.True(db.addDevice((n + k).ToString(), "1.0", made));

            Assert.True(db.isDevicePresent(n.ToString()));
            var info = db.getDeviceInfo(n.ToString());
            Assert.Equal(("1.0", made), (info.SoftwareVersion, info.ProductionDate));
            Assert.True(db.updateDevice(n.ToString(), "2.1", DateTime.Now));
            Assert.Equal("2.1", db.getDeviceInfo(n.ToString()).SoftwareVersion);

            uint free = db.getFreeSerialNum(); // the first gap above a used serial > 10
            // The lowest possible answer is 12, since its predecessor 11 must be in use; the gap
            // at n+2 means the answer cannot be higher, and gaps left by earlier runs may make it
            // lower.
            Assert.InRange(free, 12u, (uint)n + 2);
            // One below free is in use and free itself is not, which confirms that free starts a
            // gap.
            Assert.True(db.isDevicePresent((free - 1).ToString()));
            Assert.False(db.isDevicePresent(free.ToString()));
        }

        [Fact]
        public void Barcodes_LinkedToDevice_BothWays()
        {
            var db = Open();
            string code = "BC" + Uniq(), serial = Rnd.Next(1000000, 90000000).ToString();
            // Barcodes are inserted directly because DBHelper only reads and links them, so a new
            // code starts out FREE.
            Exec(db, "INSERT INTO barcodes(codevalue) VALUES(@p0)", code);

            Assert.Equal(Db.BAR_CODE_STATE.FREE, db.getBarcodeState(code));
            Assert.True(db.linkBarcodeWithDevice(code, serial)); // adds the missing device
            Assert.True(db.isDevicePresent(serial));
            Assert.Equal(Db.BAR_CODE_STATE.DEVICE, db.getBarcodeState(code));
            Assert.Equal(serial, db.getSerialByBarcode(code));
            Assert.Equal(code, db.getBarcodeBySerial(serial));
            Assert.False(db.linkBarcodeWithDevice(code, serial + "1")); // already bound
        }

        [Fact]
        public void Files_NewestVersionOfTypeReturned()
        {
            var db = Open();
            var when = new DateTime(2025, 1, 2, 3, 4, 5);
            Exec(db, "INSERT INTO files(FileType, Version, DateTime, File) VALUES('LYUTIK_CONFIG', '1.0', @p0, @p1)", when, new byte[] { 9 });
            // Both rows share a type and a time; the one returned is version 1.2, and the ref
            // arguments receive its version and date.
            Exec(db, "INSERT INTO files(FileType, Version, DateTime, File) VALUES('LYUTIK_CONFIG', '1.2', @p0, @p1)", when, new byte[] { 1, 2, 3 });

            string version = null;
            DateTime date = default;
            Assert.Equal(new byte[] { 1, 2, 3 }, db.getFile(FileType.LYUTIK_CONFIG, ref version, ref date));
            Assert.Equal(("1.2", when), (version, date));
            Assert.NotNull(db.getFile(FileType.LYUTIK_BOOTLOADER, ref version, ref date)); // shipped reference row
        }

        [Fact]
        public void TestSteps_WrittenAndReadAsResultsAndSessions()
        {
            var db = Open();
            int oper = AddOper(db, "t" + Uniq(), "Анна");
            string serial = Rnd.Next(1000000, 90000000).ToString();
            Assert.True(db.addDevice(serial, "1.0", DateTime.Now));
            // The steps below are credited to db.User.ID_OPER, which the session checks later read
            // back as oper.
            db.User.ID_OPER = oper;
            var t = new DateTime(2025, 3, 4, 10, 0, 0);

            // Steps written minutes apart belong to one session, while the WRITE_SERIAL_NUM step
            // an hour later opens a second one.
            Assert.True(db.addToMain(UserAction.WRITE_SERIAL_NUM, serial, t, "c1", "SN", serial));
            Assert.True(db.addToMain(UserAction.SELF_DIAG, serial, t.AddMinutes(1), "c2", "P", "ok"));
            Assert.True(db.addToMain(UserAction.MEGGER, serial, t.AddMinutes(2), "c3", "R", "500"));
            Assert.True(db.addToMain(UserAction.WRITE_SERIAL_NUM, serial, t.AddHours(1), "c4", "SN2", serial)); // second session

            var got = new List<(int, string, string, string)>();
            // The callback records every row it is given and returns true each time.
            Func<int, string, string, string, bool> parse = (a, c, p, v) => { got.Add((a, c, p, v)); return true; };
            // The window t..t+5 min leaves out the t+1 h step; the callback gets the action as a
            // number, so rows c1 and c2 arrive as 122 and 125, and the MEGGER row c3 comes only
            // from the isolation query, as 139.
            Assert.True(db.GetDeviceTestResultFiltered(serial, oper, t, t.AddMinutes(5), parse));
            Assert.Equal(new[] { (122, "c1", "SN", serial), (125, "c2", "P", "ok") }, got.OrderBy(g => g.Item1));
            got.Clear();
            Assert.True(db.GetDeviceTestResultFilteredIsolation(serial, oper, t, t.AddMinutes(5), parse));
            Assert.Equal(new[] { (139, "c3", "R", "500") }, got);

            int user = 0;
            DateTime last = default;
            // user and last are filled from the latest step, the one at t+1 h.
            Assert.True(db.GetDeviceLastTestResult(serial, ref user, ref last, (a, c, p, v) => true));
            Assert.Equal((oper, t.AddHours(1)), (user, last));

            var sessions = db.GetDeviceTestSessions(serial);
            Assert.Equal(new[] { t, t.AddHours(1) }, sessions.Select(x => x.DateTime).OrderBy(x => x));
            Assert.All(sessions, x => Assert.Equal((oper, "Иванов Анна"), (x.IdOper, x.UserName)));
            // The isolation sessions hold only the time of the MEGGER step.
            Assert.Equal(t.AddMinutes(2), db.GetDeviceTestSessionsIsolation(serial).Single().DateTime);
        }

        [Fact]
        public void Statistics_SavedTwiceInADay_AreSummed()
        {
            var db = Open();
            int oper = AddOper(db, "s" + Uniq(), "Ольга");
            string serial = Rnd.Next(1000000, 90000000).ToString();
            Assert.True(db.addDevice(serial, "1.0", DateTime.Now));
            db.User.ID_OPER = oper;
            Assert.True(db.addToMain(UserAction.FINISH, serial, DateTime.Now));

            // Two saves on the same day are summed field by field: 100+50 seconds, 10+5 idle, 2+1
            // tests and 1+0 errors give 150, 15, 3 and 1.
            Assert.True(db.StatisticSave(oper, DateTime.Now, 100, 10, 2, 1, STATISTIC_TYPE.FUNCTIONAL_TEST));
            Assert.True(db.StatisticSave(oper, DateTime.Now, 50, 5, 1, 0, STATISTIC_TYPE.FUNCTIONAL_TEST));
            var st = db.StatisticGet(oper, DateTime.Today, DateTime.Today.AddDays(1), STATISTIC_TYPE.FUNCTIONAL_TEST);
            Assert.Equal((150, 15, 3, 1, 1), (st.seconds_total, st.seconds_idle, st.cnt_test, st.cnt_err_test, st.cnt_device));
            // Statistics are kept per type, so MEGGER has none here and returns null.
            Assert.Null(db.StatisticGet(oper, DateTime.Today, DateTime.Today.AddDays(1), STATISTIC_TYPE.MEGGER));
        }

        [Fact]
        public void UnknownSerialOrBarcode_NotFound()
        {
            var db = Open();
            // The serial and barcode are unique to this run, so every lookup must report absence
            // as null, false or NOT_FOUND, without throwing.
            string serial = "x" + Uniq(), code = "nocode" + Uniq();
            Assert.Null(db.getDeviceInfo(serial));
            Assert.False(db.isDevicePresent(serial));
            Assert.False(db.updateDevice(serial, "1", DateTime.Now));
            Assert.Equal(Db.BAR_CODE_STATE.NOT_FOUND, db.getBarcodeState(code));
            Assert.Null(db.getSerialByBarcode(code));
            Assert.Null(db.getBarcodeBySerial(serial));
            // Even the widest time range finds nothing, so false here means no rows, not a bad
            // range.
            Assert.False(db.GetDeviceTestResultFiltered(serial, 1, DateTime.MinValue, DateTime.MaxValue, (a, c, p, v) => true));
            Assert.Empty(db.GetDeviceTestSessions(serial));
        }

        [Fact]
        public void EmulateMode_NoServerTouched()
        {
            var db = new Db();
            db.setEmulateConnection(true);
            // Connect succeeds with a host that cannot resolve and leaves conn null, which shows
            // no server is contacted.
            Assert.True(db.Connect("unused.invalid", 1, "none", "none", "none"));
            Assert.Null(db.conn);
            Assert.Equal("User Name", db.User.SurnameAndName);
            Assert.True(db.addScheme(Guid.NewGuid(), "S") && db.addRecord(Guid.Empty, Guid.Empty, "", 1, 1, 0));
            // Even when emulated, addRecord rejects an infinite value, and FindMetric reports that
            // nothing was found.
            Assert.False(db.addRecord(Guid.Empty, Guid.Empty, "", double.PositiveInfinity, 1, 0));
            Assert.False(db.FindMetric(Guid.Empty, "", "", Guid.Empty, ""));
            Assert.True(db.checkDb() && db.addToMain(UserAction.CAN, "1", DateTime.Now) && db.linkBarcodeWithDevice("b", "1"));
            // Emulated barcode lookups return empty strings and FREE, whereas a real miss gives
            // null and NOT_FOUND, as the previous test shows.
            Assert.Equal(("", "", Db.BAR_CODE_STATE.FREE), (db.getSerialByBarcode("b"), db.getBarcodeBySerial("1"), db.getBarcodeState("b")));
            Assert.Null(db.getDeviceInfo("1"));
            Assert.Null(db.StatisticGet(1, DateTime.Today, DateTime.Today, STATISTIC_TYPE.MEGGER));
            Assert.Empty(db.GetDeviceTestSessions("1"));
            // With no server, getFreeSerialNum returns 0.
            Assert.Equal(0u, db.getFreeSerialNum());
        }
    }
}
