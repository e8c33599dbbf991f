namespace ShoppingApp.Controls
{
    /// <summary>
    /// Implemented per platform; the PDF is passed as bytes despite the parameter name.
    /// </summary>
    public interface IDownloader
    {
        /// <summary>
        /// The returned bool reports whether the file was written.
        /// </summary>
        bool DownloadFile(byte[] url, string pdfName);

        void GetRuta(string pdfName);
    }
}
