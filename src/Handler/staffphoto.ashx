<%@ WebHandler Language="C#" Class="staffphoto" %>

using System;
using System.Data;
using System.Web;

public class staffphoto : IHttpHandler
{
    public void ProcessRequest(HttpContext context)
    {
        DataSet ds = new DAccess2().select_method_wo_parameter("select photo from staffphoto where staff_code='" + Convert.ToString(context.Request.QueryString["staff_code"]).Replace("'", "''") + "'", "Text");
        if (ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Rows[0]["photo"] is byte[])
        {
            context.Response.ContentType = "image/jpeg";
            context.Response.BinaryWrite((byte[])ds.Tables[0].Rows[0]["photo"]);
        }
    }

    public bool IsReusable
    {
        get { return false; }
    }
}
