/*
 * Exercises the service's sign-in, role, user look-up and server-clock methods against the shared
 * database, and the error path of the Database.Query helper. Each test builds its own PDAService
 * instance. The Database collection keeps these tests from running in parallel with other classes
 * in that collection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using Xunit;

namespace PDAService.Tests
{
    // Sign-in and user info, and the server clock, through the database.
    [Collection("Database")]
    public class SignInTests
    {
        [Fact]
        public void LoginAndUserInfo()
        {
            com.garravik.PDAService service = new com.garravik.PDAService();
            // Login succeeds only when user, password and factory id all match. Each failing call
            // changes exactly one of the three.
            Assert.True(service.Login("si_u", "si_p", "90"));
            Assert.False(service.Login("si_u", "wrong", "90"));
            Assert.False(service.Login("si_u", "si_p", "91"));
            Assert.False(service.Login("si_off", "si_p", "90"));

            DataTable roles = service.GetRole("9001");
            List<string> names = new List<string>();
            // Role names come back in the first column. Sorting them makes the comparison
            // independent of the query's row order.
            foreach (DataRow row in roles.Rows)
                names.Add(row[0].ToString());
            names.Sort();
            Assert.Equal(new[] { "SiMove", "SiReceive" }, names);

            Assert.Equal("Sign User", service.GetUserName("si_u"));
            // An unknown user name yields an empty string, not null.
            Assert.Equal(string.Empty, service.GetUserName("nobody"));
            DataTable info = service.GetUserInfo("si_u");
            Assert.Equal(9001, info.Rows[0]["emp_id"]);
            Assert.Equal("Sign User", info.Rows[0]["emp_name"]);
        }

        [Fact]
        public void ServerTimeComesFromTheDatabase()
        {
            DateTime time = new com.garravik.PDAService().GetServerTime();
            // A two-minute window around the local clock allows for small drift between the test
            // host and the database server.
            Assert.InRange(time, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void RefusedStatementRaisesSqlException()
        {
            // Both statements fail on the server, one on an unknown column and one on a column and
            // value count mismatch. The failure surfaces as SqlException and not as an empty
            // table.
            Assert.Throws<SqlException>(() => Database.Query("select no_such_column from sys_emp"));
            Assert.Throws<SqlException>(() => Database.Query("insert into sys_emp (emp_id, emp_no) values (9009)"));
        }
    }
}
