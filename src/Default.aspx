<%@ Page Language="C#" %>
<%-- Stand-in for the college ERP's sign-in page, which this sub-site does not hold: a known user code signs in, with
     no password check, filling the session keys that the BlackBox master page reads and recording a sign-in entry. --%>
<script runat="server">
    protected void btnLogin_Click(object sender, EventArgs e)
    {
        DAccess2 da = new DAccess2();
        string usercode = txtUserCode.Text.Trim().Replace("'", "''");
        if (usercode == "")
        {
            lblError.Text = "Enter your user code.";
            return;
        }
        System.Data.DataSet ds = da.select_method_wo_parameter("select user_code, college_code, group_code, staff_code from usermaster where user_code='" + usercode + "'", "Text");
        if (ds.Tables[0].Rows.Count == 0)
        {
            lblError.Text = "Unknown user code.";
            return;
        }
        string entrycode = da.GetFunction("select coalesce(max(entry_code), 0) + 1 from user_entry");
        da.update_method_wo_parameter("insert into user_entry (entry_code, user_code, time_in) values ('" + entrycode + "', '" + usercode + "', CURRENT_TIMESTAMP)", "Text");
        System.Data.DataRow user = ds.Tables[0].Rows[0];
        Session["collegecode"] = Convert.ToString(user["college_code"]);
        Session["group_code"] = Convert.ToString(user["group_code"]);
        Session["UserCode"] = Convert.ToString(user["user_code"]);
        Session["Staff_Code"] = Convert.ToString(user["staff_code"]);
        Session["Entry_Code"] = entrycode;
        Response.Redirect("~/BlackBox.aspx");
    }
</script>
<!DOCTYPE html>
<html>
<head>
    <title>Sign in</title>
</head>
<body>
    <form id="form1" runat="server">
        User code <asp:TextBox ID="txtUserCode" runat="server"></asp:TextBox>
        <asp:Button ID="btnLogin" runat="server" Text="Sign in" OnClick="btnLogin_Click" />
        <asp:Label ID="lblError" runat="server" ForeColor="Red"></asp:Label>
    </form>
</body>
</html>
