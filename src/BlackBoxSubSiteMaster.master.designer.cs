public partial class BlackBoxSubSiteMaster
{
    protected global::System.Web.UI.WebControls.ContentPlaceHolder head;
    protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
    protected global::System.Web.UI.WebControls.Label lblcolname;
    protected global::System.Web.UI.WebControls.ImageButton ImageButton3;
    protected global::System.Web.UI.WebControls.ImageButton ImageButton4;
    protected global::System.Web.UI.WebControls.ImageButton ImageButton2;
    protected global::System.Web.UI.WebControls.Image img_stfphoto;
    protected global::System.Web.UI.WebControls.ImageButton ImageButton1;
    protected global::System.Web.UI.WebControls.ImageButton LinkButton1;
    protected global::System.Web.UI.WebControls.Image imgstdphoto;
    protected global::System.Web.UI.WebControls.Label lbslstaffname;
    protected global::System.Web.UI.WebControls.Label lbldesignation;
    protected global::System.Web.UI.WebControls.Label lbldept;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl tabs1;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl MasterList;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl tabs2;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl OperationList;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl tabs3;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl ReportList;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl tabs4;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl ChartList;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl MainDivIdValue;
    protected global::System.Web.UI.WebControls.ContentPlaceHolder MainContent;
    protected global::System.Web.UI.HtmlControls.HtmlForm form1;
}
