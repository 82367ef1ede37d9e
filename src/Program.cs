namespace AuthorizeWSID
{
    class Program
    {
        static void Main(string[] args)
        {

            // All work, including the result file, happens inside this call; the process exits
            // once it returns.
            WIDManager iWIDManager = new WIDManager();
            iWIDManager.DoAuthorize(args);
        }
    }
}
