<%@ Page Title="BlackBox" Language="C#" MasterPageFile="~/BlackBoxSubSiteMaster.master" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
</asp:Content>
