namespace ShoppingApp.Controls
{
    /// <summary>
    /// Implemented per platform; the PDF is passed as bytes.
    /// </summary>
    public interface IDownloader
    {
        /// <summary>
        /// The returned bool reports whether the file was written.
        /// </summary>
        bool DownloadFile(byte[] bytes, string pdfName);

        void GetRuta(string pdfName);
    }
}
