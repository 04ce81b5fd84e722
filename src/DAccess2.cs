/*
 * Runs SQL text against the database named by the BlackBox connection string, opening and
 * disposing a new connection on every call. One method returns a single value as a string, one
 * fills a DataSet, and one returns the affected row count. userTimeOut stamps the current time on
 * one user_entry row through the row-count method.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

public class DAccess2
{
    string connectionString = ConfigurationManager.ConnectionStrings["BlackBox"].ConnectionString;

    public string GetFunction(string sql)
    {
        using (SqlConnection con = new SqlConnection(connectionString))
        {
            con.Open();
            object value = new SqlCommand(sql, con).ExecuteScalar();
            // A missing row and a database NULL both give "0", so a caller can't tell them apart
            // from a stored 0.
            return value == null || value == DBNull.Value ? "0" : Convert.ToString(value);
        }
    }

    public DataSet select_method_wo_parameter(string sql, string type)
    {
        using (SqlConnection con = new SqlConnection(connectionString))
        {
            SqlCommand cmd = new SqlCommand(sql, con);
            // type must name a CommandType member, such as "Text" or "StoredProcedure"; any other
            // string makes Enum.Parse throw before the query runs.
            cmd.CommandType = (CommandType)Enum.Parse(typeof(CommandType), type);
            DataSet ds = new DataSet();
            // Fill opens and closes the connection itself, so no Open call is needed here.
            new SqlDataAdapter(cmd).Fill(ds);
            return ds;
        }
    }

    public int update_method_wo_parameter(string sql, string type)
    {
        using (SqlConnection con = new SqlConnection(connectionString))
        {
            SqlCommand cmd = new SqlCommand(sql, con);
            cmd.CommandType = (CommandType)Enum.Parse(typeof(CommandType), type);
            con.Open();
            return cmd.ExecuteNonQuery();
        }
    }

    public void userTimeOut(string entrycode)
    {
        // Each quote in entrycode is doubled, so the value stays inside one SQL string literal.
        update_method_wo_parameter("update user_entry set time_out=CURRENT_TIMESTAMP where entry_code='" + entrycode.Replace("'", "''") + "'", "Text");
    }
}
