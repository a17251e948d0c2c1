namespace elneTo.Resources
{
    /// <summary>
    /// Request templates read by Webpart.webparts_list_viewstate: the folder comes from the path
    /// resources (key xmlDIR), the file name is the view-state list request.
    /// </summary>
    internal static class inputMessages
    {
        internal static string xmlDIR
        {
            get { return path.xmlDIR; }
        }

        internal const string im_webpart_list_viewstate = "webpart_list_viewstate.xml";
    }
}
