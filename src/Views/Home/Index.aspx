<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage" %>
<!DOCTYPE html>
<html>
<head>
    <title>PAB</title>
</head>
<body>
    <p><%: ViewBag.MyURL %></p>
</body>
</html>
