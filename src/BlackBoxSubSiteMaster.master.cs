/*
 * Code-behind for the BlackBox master page. Each request needs a college code in session, then
 * fills the header with the college name, a per-user theme color, the signed-in identity and a
 * menu of BlackBox pages. The grouporusercode field is set first and then drives the menu query.
 * EntryCheck upserts the fixed page list from BuildTable into Security_Rights_Details before that
 * list is read back as menu rows. The theme color feeds both the header div's inline style and a
 * style block added to the page head. lb2_Click ends the session.
 */
using System;
using System.Data;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
using System.Data.OleDb;

public partial class BlackBoxSubSiteMaster :System.Web.UI.MasterPage
{
    DAccess2 da = new DAccess2();
    /// <summary>
    /// SQL predicate on either group_code or user_code. Page_Load sets it at its start, and both
    /// menu queries splice it into their subselects, so it must be set before the try block runs.
    /// </summary>
    string grouporusercode = string.Empty;
    string sql = string.Empty;
    protected void Page_Load(object sender, EventArgs e)
    {
        // Response.Redirect with one argument ends the response, so nothing below runs for a
        // request without a college code.
        if (Session["collegecode"] == null)
        {
            Response.Redirect("~/Default.aspx");
        }
        string groupcode = Convert.ToString(Session["group_code"]);
        // Only the first of several semicolon-separated group codes is kept, e.g. "12;15" becomes
        // "12".
        if (groupcode.Contains(";"))
        {
            string[] group_semi = groupcode.Split(';');
            groupcode = group_semi[0];
        }

        // The untrimmed, unsplit session value decides. Empty, "0" or "-1" falls back to the user
        // code, e.g. "0" gives " user_code='<usercode>'".
        if (Session["group_code"].ToString().Trim() != "" && Session["group_code"].ToString().Trim() != "0" && Session["group_code"].ToString().Trim() != "-1")
        {
            // SqlEscape doubles quotes so the code stays inside the quoted literal.
            grouporusercode = " group_code='" + SqlEscape(groupcode) + "'";
        }
        else
        {
            grouporusercode = " user_code='" + SqlEscape(Session["usercode"].ToString().Trim()) + "'";
        }

        // Keys here differ only in case from "collegecode" and "usercode" elsewhere, which ASP.NET
        // session state treats as the same key.
        string collegecode = Session["Collegecode"].ToString();
        string collname = da.GetFunction("select collname from collinfo where  college_code='" + SqlEscape(collegecode) + "'");
        string collname_comm;
        // With the user's UseCommonCollegeCode setting at "1", the common name replaces collname
        // only when its trimmed length is over one character. A value such as "X" keeps the
        // regular name.
        if (da.GetFunction("select LinkValue from New_InsSettings where LinkName='UseCommonCollegeCode' and user_code ='" + SqlEscape(Session["UserCode"].ToString()) + "'") == "1")
        {
            collname_comm = da.GetFunction("select com_name from collinfo where  college_code='" + SqlEscape(collegecode) + "'").Trim();
            collname = collname_comm.Length > 1 ? collname_comm : collname;
        }
        lblcolname.Text = collname;

        string farbourcolor = da.GetFunction("select Farvour_color from user_color where user_code='" + SqlEscape(Session["UserCode"].ToString()) + "' and college_code='" + SqlEscape(collegecode) + "'");
        string color = "";
        // A stored "0" means no chosen color and uses the fixed default; any other stored value is
        // used as given.
        if (farbourcolor.Trim() == "0")
        {
            color = "#06d995";
        }
        else
        {
            color = farbourcolor;
        }
        // Header style and identity labels are set only on the first load and are not recomputed
        // on postback, so they persist only through control view state.
        if (!IsPostBack)
        {
            MainDivIdValue.Attributes.Add("style", "background-color:" + color + ";border-bottom: 6px solid lightyellow; box-shadow: 0 0 11px -4px; height: 58px; left: 0; position: fixed; z-index: 2; top: 0; width: 100%;");
            // A staff code in session selects the staff view (photo, name, designation,
            // department); otherwise only the user's full name is shown.
            if (Convert.ToString(Session["Staff_Code"]) != "")
            {
                img_stfphoto.ImageUrl = "~/Handler/staffphoto.ashx?staff_code=" + Session["Staff_Code"];
                imgstdphoto.ImageUrl = "~/Handler/staffphoto.ashx?staff_code=" + Session["Staff_Code"];
                string desigcode = "";
                sql = "select desig_code from stafftrans where staff_code='" + SqlEscape(Convert.ToString(Session["Staff_Code"])) + "' and latestrec=1";
                desigcode = da.GetFunction(sql);
                // The labels are filled only when the latest stafftrans row yields a designation
                // code. Without one the photo is still set but the three labels stay as in the
                // markup.
                if (desigcode != "" && desigcode != null)
                {
                    string desig = "";
                    // Designation names are looked up per college, using the session college code.
                    sql = "select dm.desig_name from desig_master dm where dm.desig_code='" + SqlEscape(desigcode) + "' and collegecode='" + SqlEscape(Session["collegecode"].ToString()) + "'";
                    desig = da.GetFunction(sql);
                    string staffname = "";
                    sql = "select staff_name from staffmaster where staff_code='" + SqlEscape(Convert.ToString(Session["staff_code"])) + "'";
                    staffname = da.GetFunction(sql);
                    {
                        string dept = "";
                        // Department acronym comes from the same latest stafftrans row joined to
                        // Department.
                        sql = "select dt.dept_acronym from Department dt,stafftrans st where dt.Dept_code=st.dept_code and staff_code='" + SqlEscape(Convert.ToString(Session["staff_code"])) + "' and latestrec=1";
                        dept = da.GetFunction(sql);
                        lbslstaffname.Text = staffname;
                        lbldesignation.Text = desig;
                        lbldept.Text = dept;
                    }
                }

            }
            else
            {
                string userName = "";
                sql = "select full_name from usermaster where user_code='" + SqlEscape(Convert.ToString(Session["UserCode"])) + "'";
                userName = da.GetFunction(sql);

                lbslstaffname.Text = userName;
            }
        }

        try
        {
           
            // Runs on every request, postbacks included, so the rights rows for the fixed pages
            // exist and are current before the menu query below reads them.
            EntryCheck();
            DataSet ds = new DataSet();
            DataView dv = new DataView();
            string strquery = string.Empty;
            // The two SELECTs run as one batch. Tables[0] holds the distinct headers and serves
            // only as a non-empty check. Tables[1] holds the page rows ordered by HeaderPriority,
            // then PagePriority.
            strquery = "  select distinct HeaderName from Security_Rights_Details where Rights_Code in(select rights_code from security_user_right where " + grouporusercode + " ) and ModuleName='BlackBox'";
            strquery = strquery + " select ModuleName ,HeaderName ,Rights_Code ,ReportId ,ReportName ,PageName ,HelpURL  from Security_Rights_Details where Rights_Code in (select rights_code from security_user_right where " + grouporusercode + " ) and ModuleName='BlackBox'  order by HeaderPriority, PagePriority asc";
            ds = da.select_method_wo_parameter(strquery, "Text");
            // Menus are built only when both result tables have rows. Any exception in this block
            // is swallowed, leaving the list visibility as declared in markup.
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && ds.Tables[1].Rows.Count > 0)
            {

                // Setting RowFilter on the shared DefaultView replaces the previous filter, so
                // each section sees only its header's rows in query order.
                ds.Tables[1].DefaultView.RowFilter = " HeaderName='Master'";
                dv = ds.Tables[1].DefaultView;
                if (dv.Count > 0)
                {
                    // One li with an anchor per row, opening PageName in a new tab. Re-adding the
                    // style attribute each pass replaces the same key, so only one style remains.
                    MasterList.Visible = true;
                    for (int i = 0; i < dv.Count; i++)
                    {
                        HtmlGenericControl d1 = new HtmlGenericControl("li");
                        tabs1.Controls.Add(d1);
                        tabs1.Attributes.Add("style", "background-color: #F0F0F0;box-shadow: 0px 0px 8px #999999; -moz-box-shadow: 0px 0px 10px #999999;-webkit-box-shadow: 0px 0px 10px #999999;border: 1px solid #D9D9D9;border-radius: 0px 15px 0px 15px;");
                        HtmlGenericControl myAnchor = new HtmlGenericControl("a");
                        myAnchor.Attributes.Add("target", "_blank");
                        myAnchor.Attributes.Add("href", Convert.ToString(dv[i]["PageName"]));
                        myAnchor.InnerText = Convert.ToString(dv[i]["ReportName"]);
                        d1.Controls.Add(myAnchor);
                    }
                }
                else
                {
                    MasterList.Visible = false;
                }

                // Same pattern for Operation rows, into tabs2 under OperationList.
                ds.Tables[1].DefaultView.RowFilter = " HeaderName='Operation'";
                dv = ds.Tables[1].DefaultView;
                if (dv.Count > 0)
                {
                    OperationList.Visible = true;
                    for (int i = 0; i < dv.Count; i++)
                    {
                        HtmlGenericControl d1 = new HtmlGenericControl("li");
                        tabs2.Controls.Add(d1);
                        tabs2.Attributes.Add("style", "background-color: #F0F0F0;box-shadow: 0px 0px 8px #999999; -moz-box-shadow: 0px 0px 10px #999999;-webkit-box-shadow: 0px 0px 10px #999999;border: 1px solid #D9D9D9;border-radius: 0px 15px 0px 15px;");
                        HtmlGenericControl myAnchor = new HtmlGenericControl("a");
                        myAnchor.Attributes.Add("target", "_blank");
                        myAnchor.Attributes.Add("href", Convert.ToString(dv[i]["PageName"]));
                        myAnchor.InnerText = Convert.ToString(dv[i]["ReportName"]);
                        d1.Controls.Add(myAnchor);
                    }
                }
                else
                {
                    OperationList.Visible = false;
                }

                // Same pattern for Report rows. All three rows from BuildTable carry header
                // "Report", so they land here in tabs3.
                ds.Tables[1].DefaultView.RowFilter = " HeaderName='Report'";
                dv = ds.Tables[1].DefaultView;
                if (dv.Count > 0)
                {
                    ReportList.Visible = true;
                    for (int i = 0; i < dv.Count; i++)
                    {
                        HtmlGenericControl d1 = new HtmlGenericControl("li");
                        tabs3.Controls.Add(d1);
                        tabs3.Attributes.Add("style", "background-color: #F0F0F0;box-shadow: 0px 0px 8px #999999; -moz-box-shadow: 0px 0px 10px #999999;-webkit-box-shadow: 0px 0px 10px #999999;border: 1px solid #D9D9D9;border-radius: 0px 15px 0px 15px;");
                        HtmlGenericControl myAnchor = new HtmlGenericControl("a");
                        myAnchor.Attributes.Add("target", "_blank");
                        myAnchor.Attributes.Add("href", Convert.ToString(dv[i]["PageName"]));
                        myAnchor.InnerText = Convert.ToString(dv[i]["ReportName"]);
                        d1.Controls.Add(myAnchor);
                    }
                }
                else
                {
                    ReportList.Visible = false;
                }

                // Same pattern for Chart rows, into tabs4 under ChartList.
                ds.Tables[1].DefaultView.RowFilter = " HeaderName='Chart'";
                dv = ds.Tables[1].DefaultView;
                if (dv.Count > 0)
                {
                    ChartList.Visible = true;
                    for (int i = 0; i < dv.Count; i++)
                    {
                        HtmlGenericControl d1 = new HtmlGenericControl("li");
                        tabs4.Controls.Add(d1);
                        tabs4.Attributes.Add("style", "background-color: #F0F0F0;box-shadow: 0px 0px 8px #999999; -moz-box-shadow: 0px 0px 10px #999999;-webkit-box-shadow: 0px 0px 10px #999999;border: 1px solid #D9D9D9;border-radius: 0px 15px 0px 15px;");
                        HtmlGenericControl myAnchor = new HtmlGenericControl("a");
                        myAnchor.Attributes.Add("target", "_blank");
                        myAnchor.Attributes.Add("href", Convert.ToString(dv[i]["PageName"]));
                        myAnchor.InnerText = Convert.ToString(dv[i]["ReportName"]);
                        d1.Controls.Add(myAnchor);
                    }
                }
                else
                {
                    ChartList.Visible = false;
                }
            }
        }
        catch
        {

        }
        
        // The menu hover and border rules use the same theme color. This control is added on every
        // request because it is not restored on postback, and it needs a server-side head
        // (Page.Header) to attach to.
        LiteralControl li = new LiteralControl();
        li.Text = "<style type=\"text/css\" rel=\"stylesheet\">#showmenupages .has-sub ul li:hover a\r\n                                                {\r\ncolor:lightyellow;\r\n                                                    background-color:" + color + ";\r\n\r\n                                                }\r\n#showmenupages .has-sub ul li a\r\n        {\r\nborder-bottom: 1px dotted " + color + ";\r\n}\r\nul li\r\n{\r\n  border-bottom: 1px dotted " + color + ";\r\n            border-right: 1px dotted " + color + ";\r\n}\r\nul li:hover\r\n        {\r\ncolor:lightyellow;\r\n background-color:" + color + ";\r\nborder-radius:5px;\r\n}\r\na:hover\r\n        {\r\ncolor:lightyellow;\r\n}\r\n                                                </style>\r\n                                                ";

        this.Page.Header.Controls.Add(li);
    }

    /// <summary>
    /// For each row from BuildTable it sends one IF EXISTS … UPDATE … ELSE INSERT batch keyed on
    /// Rights_Code, so repeated runs update rows instead of duplicating them. An exception ends the
    /// loop, and the remaining rows are skipped for that request.
    /// </summary>
    private void EntryCheck()
    {
        DataTable dtbuild = BuildTable();
        try
        {
            for (int i = 0; i < dtbuild.Rows.Count; i++)
            {
                StringBuilder sbquery = new StringBuilder();

                string RightsCode = Convert.ToString(dtbuild.Rows[i]["RightsCode"]);
                // Example: the first row updates or inserts Rights_Code 140001 with PageName
                // BlackBox3.aspx, HeaderName Report, PagePriority 1 and HeaderPriority 2.
                sbquery.Append("IF Exists (select Rights_Code from Security_Rights_Details where  Rights_Code ='" + RightsCode + "') Update Security_Rights_Details set ModuleName ='" + Convert.ToString(dtbuild.Rows[i]["Module"]) + "',HeaderName='" + Convert.ToString(dtbuild.Rows[i]["Header"]) + "' ,ReportId='" + Convert.ToString(dtbuild.Rows[i]["ReportId"]) + "' ,ReportName='" + Convert.ToString(dtbuild.Rows[i]["ReportName"]) + "' ,PageName='" + Convert.ToString(dtbuild.Rows[i]["PageName"]) + "' ,HelpURL='" + Convert.ToString(dtbuild.Rows[i]["HelpPage"]) + "' ,PagePriority='" + Convert.ToString(dtbuild.Rows[i]["PagePriority"]) + "' ,HeaderPriority='" + Convert.ToString(dtbuild.Rows[i]["HeaderPriority"]) + "' where Rights_Code ='" + RightsCode + "' ELSE insert into Security_Rights_Details (ModuleName ,HeaderName ,Rights_Code ,ReportId ,ReportName ,PageName ,HelpURL ,PagePriority ,HeaderPriority ) values ('" + Convert.ToString(dtbuild.Rows[i]["Module"]) + "','" + Convert.ToString(dtbuild.Rows[i]["Header"]) + "','" + RightsCode + "','" + Convert.ToString(dtbuild.Rows[i]["ReportId"]) + "','" + Convert.ToString(dtbuild.Rows[i]["ReportName"]) + "','" + Convert.ToString(dtbuild.Rows[i]["PageName"]) + "','" + Convert.ToString(dtbuild.Rows[i]["HelpPage"]) + "','" + Convert.ToString(dtbuild.Rows[i]["PagePriority"]) + "','" + Convert.ToString(dtbuild.Rows[i]["HeaderPriority"]) + "')");

                da.update_method_wo_parameter(sbquery.ToString(), "Text");
            }
        }
        catch
        {

        }
    }

    /// <summary>
    /// The fixed page list for the BlackBox module. Rows.Add values must follow the column order
    /// declared here, since EntryCheck reads them by these column names. Editing a row changes
    /// Security_Rights_Details on the next page load.
    /// </summary>
    private DataTable BuildTable()
    {
        DataTable dttables1 = new DataTable();
        dttables1.Columns.Add("RightsCode");
        dttables1.Columns.Add("Module");
        dttables1.Columns.Add("Header");
        dttables1.Columns.Add("ReportId");
        dttables1.Columns.Add("ReportName");
        dttables1.Columns.Add("PageName");
        dttables1.Columns.Add("HelpPage");
        dttables1.Columns.Add("PagePriority");
        dttables1.Columns.Add("HeaderPriority");


        dttables1.Rows.Add("140001", "BlackBox", "Report", "BB001", "Black Box 1", "BlackBox3.aspx", "HelpPage.Html", "1", "2");
        dttables1.Rows.Add("140002", "BlackBox", "Report", "BB002", "Black Box 2", "TimeTableBlackBox.aspx", "HelpPage.Html", "2", "2");
        dttables1.Rows.Add("140004", "BlackBox", "Report", "BB003", "Black Box 3", "PostedHourReport.aspx", "HelpPage.Html", "3", "2");
       


        return dttables1;
    }

    /// <summary>
    /// Logout handler.
    /// </summary>
    protected void lb2_Click(object sender, EventArgs e)
    {
        // userTimeOut gets the entry code before the session is cleared, since it is read from the
        // session.
        if (Session["Entry_Code"] != null)
        {
            string strentrycode = Session["Entry_Code"].ToString();
            da.userTimeOut(strentrycode);
        }
        // Abandon takes effect only at the end of the request, while Clear and RemoveAll empty the
        // collection at once.
        Session.Abandon();
        Session.Clear();
        Session.RemoveAll();
        FormsAuthentication.SignOut();
        // Passing false lets the request finish normally instead of ending the response at this
        // call.
        Response.Redirect("~/Default.aspx", false);
    }

    /// <summary>
    /// Doubles each single quote so a value can sit inside a quoted SQL literal, e.g. a'b becomes
    /// a''b. A null value throws on Replace.
    /// </summary>
    private static string SqlEscape(string value)
    {
        return value.Replace("'", "''");
    }
}
