/*
 * Reads and writes monthly credit card amounts, their notes and the cards themselves in a SQL
 * Server database, each method opening its own connection from the DefaultConnection connection
 * string. Amount rows in tbl_Imports are identified by card id, year and month, and a note lives
 * on that same row, so the note methods update an existing amount row rather than insert one.
 * Cards live in tbl_CreditCards and are deactivated rather than removed. The methods are static,
 * share no state and need no particular call order; the writes report whether at least one row
 * changed.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.ComponentModel;

namespace ExcelNote
{
    /// <summary>
    /// Marks the class as a data object so data source controls such as ObjectDataSource can list
    /// its methods.
    /// </summary>
    [DataObject(true)]
    public class DataService
    {
        /// <summary>
        /// Loads the grid rows for one year by running the stored procedure
        /// sp_GetCreditCardImports; the columns of the returned table are whatever the procedure
        /// selects, and DataTable.Load copies every row before the reader is disposed.
        /// </summary>
        public static DataTable GetAllByDetail(int year)
        {
            DataTable results = new DataTable();
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_GetCreditCardImports", connection))
                {
                    // The year travels as smallint, so it must fit that range (up to 32767).
                    cmd.Parameters.Add("@YEAR", SqlDbType.SmallInt).Value = year;
                    cmd.CommandType = CommandType.StoredProcedure;
                    connection.Open();
                    // CloseConnection closes the connection as soon as the reader is disposed,
                    // before the outer using block also disposes it.
                    using (SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        results.Load(reader);
                    }
                }
            }
            return results;
        }
        
        /// <summary>
        /// Default select method for data source controls; returns each year as key with its text
        /// form as the display value.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select, true)]
        public static SortedDictionary<int, string> GetYears()
        {
            SortedDictionary<int, string> results = new SortedDictionary<int, string>();
            string sql = "SELECT DISTINCT [Year] FROM [tbl_Imports] ORDER BY [Year]";
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString))
            {
                using (SqlCommand cmd = new SqlCommand(sql, connection))
                {
                    connection.Open();
                    using (SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        while (reader.Read())
                        {
                            // The unboxing cast to Int16 requires the Year column to come back as
                            // smallint; the key is then widened to int.
                            results.Add((Int16)reader[0], reader[0].ToString());
                        }
                    }
                }
            }
            
            // Adds the current and next year even when no rows exist for them, so both can always
            // be picked; the SortedDictionary keeps the keys ordered. Example: table holds Y-2
            // only and now is Y, so the result is Y-2, Y, Y+1.
            int now = DateTime.Now.Year;
            int next = now + 1;
            if(!results.ContainsKey(now))
                results.Add(now, now.ToString());
            if (!results.ContainsKey(next))
                results.Add(next, next.ToString());

            return results;
        }

        /// <summary>
        /// Attaches a note to an existing amount row; a null or empty note returns true without
        /// touching the database.
        /// </summary>
        public static bool AddNewNote(int creditCardId, int year, byte month, string note)
        {
            if (String.IsNullOrEmpty(note))
                return true;

            string sql = "UPDATE tbl_Imports SET [Note] = @note WHERE CreditCardId = @creditCardId AND [MONTH] = @month AND [YEAR] = @year";
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString))
            {
                using (SqlCommand cmd = new SqlCommand(sql, connection))
                {
                    cmd.Parameters.Add("@note", SqlDbType.NVarChar, 500).Value = note;
                    cmd.Parameters.Add("@creditCardId", SqlDbType.Int).Value = creditCardId;
                    cmd.Parameters.Add("@year", SqlDbType.SmallInt).Value = year;
                    cmd.Parameters.Add("@month", SqlDbType.SmallInt).Value = month;
                    connection.Open();
                    // Returns false when no amount row exists for that card, year and month,
                    // because an UPDATE inserts nothing.
                    return cmd.ExecuteNonQuery() > 0;
                }
            }
        }

        /// <summary>
        /// Clears the note by setting it to null; the amount row itself stays.
        /// </summary>
        public static bool DeleteNote(int creditCardId, int year, byte month)
        {
            string sql = "UPDATE tbl_Imports SET [Note] = null WHERE CreditCardId = @creditCardId AND [MONTH] = @month AND [YEAR] = @year";
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString))
            {
                using (SqlCommand cmd = new SqlCommand(sql, connection))
                {
                    cmd.Parameters.Add("@creditCardId", SqlDbType.Int).Value = creditCardId;
                    cmd.Parameters.Add("@year", SqlDbType.SmallInt).Value = year;
                    cmd.Parameters.Add("@month", SqlDbType.SmallInt).Value = month;
                    connection.Open();
                    return cmd.ExecuteNonQuery() > 0;
                }
            }
        }

        /// <summary>
        /// An empty or null note is treated as a delete; otherwise it runs the same update as
        /// AddNewNote.
        /// </summary>
        public static bool UpdateNote(int creditCardId, int year, byte month, string note)
        {
            if (String.IsNullOrEmpty(note))
            {
                return DeleteNote(creditCardId, year, month);
            }

            string sql = "UPDATE tbl_Imports SET [Note] = @note WHERE CreditCardId = @creditCardId AND [MONTH] = @month AND [YEAR] = @year";
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString))
            {
                using (SqlCommand cmd = new SqlCommand(sql, connection))
                {
                    cmd.Parameters.Add("@creditCardId", SqlDbType.Int).Value = creditCardId;
                    cmd.Parameters.Add("@year", SqlDbType.SmallInt).Value = year;
                    cmd.Parameters.Add("@month", SqlDbType.SmallInt).Value = month;
                    cmd.Parameters.Add("@note", SqlDbType.NVarChar, 500).Value = note;
                    connection.Open();
                    return cmd.ExecuteNonQuery() > 0;
                }
            }
        }

        public static string GetNote(int creditCardId, int year, byte month)
        {
            string sql = "SELECT [Note] FROM tbl_Imports WHERE CreditCardId = @creditCardId AND [MONTH] = @month AND [YEAR] = @year";
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString))
            {
                using (SqlCommand cmd = new SqlCommand(sql, connection))
                {
                    cmd.Parameters.Add("@creditCardId", SqlDbType.Int).Value = creditCardId;
                    cmd.Parameters.Add("@year", SqlDbType.SmallInt).Value = year;
                    cmd.Parameters.Add("@month", SqlDbType.SmallInt).Value = month;
                    connection.Open();
                    // The as cast yields null both when no row matches and when the stored note is
                    // NULL.
                    return cmd.ExecuteScalar() as string;
                }
            }
        }

        /// <summary>
        /// Inserts a card with only its name; the returned flag is true when the insert wrote a
        /// row.
        /// </summary>
        public static bool AddNewCreditCard(string creditCardName)
        {
            string sql = "INSERT INTO tbl_CreditCards ([Name]) VALUES (@Name)";
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString))
            {
                using (SqlCommand cmd = new SqlCommand(sql, connection))
                {
                    cmd.Parameters.Add("@Name", SqlDbType.NVarChar).Value = creditCardName;

                    connection.Open();
                    return cmd.ExecuteNonQuery() > 0;
                }
            }
        }

        /// <summary>
        /// Renames the card with the given Id; false when no card has that Id.
        /// </summary>
        public static bool UpdateCreditCard(int creditCardId, string creditCardName)
        {
            string sql = "UPDATE tbl_CreditCards SET [Name] = @Name WHERE Id = @creditCardId";
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString))
            {
                using (SqlCommand cmd = new SqlCommand(sql, connection))
                {
                    cmd.Parameters.Add("@creditCardId", SqlDbType.Int).Value = creditCardId;
                    cmd.Parameters.Add("@Name", SqlDbType.NVarChar).Value = creditCardName;
                    connection.Open();
                    return cmd.ExecuteNonQuery() > 0;
                }
            }
        }

        public static string GetCreditCard(int creditCardId)
        {
            string sql = "SELECT [Name] FROM tbl_CreditCards WHERE Id = @creditCardId";
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString))
            {
                using (SqlCommand cmd = new SqlCommand(sql, connection))
                {
                    cmd.Parameters.Add("@creditCardId", SqlDbType.Int).Value = creditCardId;
                    connection.Open();
                    // ExecuteScalar returns null when no card matches, and the cast then gives a
                    // null name.
                    return (string)cmd.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Deactivates the card by setting Active to 0; the card row and its amount rows remain in
        /// the database.
        /// </summary>
        public static bool DeleteCreditCard(int creditCardId)
        {
            string sql = "UPDATE tbl_CreditCards SET [Active] = 0 WHERE Id = @creditCardId";
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString))
            {
                using (SqlCommand cmd = new SqlCommand(sql, connection))
                {
                    cmd.Parameters.Add("@creditCardId", SqlDbType.Int).Value = creditCardId;
                    connection.Open();
                    return cmd.ExecuteNonQuery() > 0;
                }
            }
        }

        /// <summary>
        /// Deletes the whole amount row for that card, year and month, so any note stored on it is
        /// lost too.
        /// </summary>
        public static bool RemoveImport(int creditCardId, int year, byte month)
        {
            string sql = "DELETE FROM tbl_Imports WHERE CreditCardId = @creditCardId AND [Year] = @year AND [Month] = @month";
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString))
            {
                using (SqlCommand cmd = new SqlCommand(sql, connection))
                {
                    cmd.Parameters.Add("@creditCardId", SqlDbType.Int).Value = creditCardId;
                    cmd.Parameters.Add("@year", SqlDbType.Int).Value = year;
                    cmd.Parameters.Add("@month", SqlDbType.SmallInt).Value = month;
                    connection.Open();
                    return cmd.ExecuteNonQuery() > 0;
                }
            }
        }

        /// <summary>
        /// Inserts a new amount row for one card and month; the amount is sent as SQL money.
        /// </summary>
        public static bool AddImport(int creditCardId, int year, byte month, decimal import)
        {
            string sql = @"INSERT INTO tbl_Imports ([CreditCardId], [Year], [Month], [Import])
                VALUES (@creditCardId, @year, @month, @import)";
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString))
            {
                using (SqlCommand cmd = new SqlCommand(sql, connection))
                {
                    cmd.Parameters.Add("@creditCardId", SqlDbType.Int).Value = creditCardId;
                    cmd.Parameters.Add("@year", SqlDbType.Int).Value = year;
                    cmd.Parameters.Add("@month", SqlDbType.SmallInt).Value = month;
                    cmd.Parameters.Add("@import", SqlDbType.Money).Value = import;
                    connection.Open();
                    return cmd.ExecuteNonQuery() > 0;
                }
            }
        }

        /// <summary>
        /// Changes only the amount of an existing row, so a note on that row is kept.
        /// </summary>
        public static bool UpdateImport(int creditCardId, int year, byte month, decimal import)
        {
            string sql = @"UPDATE tbl_Imports SET [Import] = @import
                WHERE CreditCardId = @creditCardId AND [Year] = @year AND [Month] = @month";
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString))
            {
                using (SqlCommand cmd = new SqlCommand(sql, connection))
                {
                    cmd.Parameters.Add("@creditCardId", SqlDbType.Int).Value = creditCardId;
                    cmd.Parameters.Add("@year", SqlDbType.Int).Value = year;
                    cmd.Parameters.Add("@month", SqlDbType.SmallInt).Value = month;
                    cmd.Parameters.Add("@import", SqlDbType.Money).Value = import;
                    connection.Open();
                    return cmd.ExecuteNonQuery() > 0;
                }
            }
        }
    }
}
