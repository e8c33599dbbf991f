/*
 * Downloads a PDF for the item picked in the shared AllArticulos state, shows it through a
 * bindable stream, and lets the user save it to storage or share a saved copy. When
 * objSelectCatPDFyes is true the item is a catalogue entry; otherwise it is an invoice. The
 * constructor sets the file name, wires both commands and queues getQueryPDF on the main thread.
 * getQueryPDF either returns the bytes or shows an alert and returns null. The bytes are kept in
 * `stream`, which descargarPDF passes to the platform IDownloader. compartirPDF looks for the
 * saved file in a folder path read from shared state and offers to download it when it is missing.
 * Both storage actions first go through PERMISOS.
 */
using ShoppingApp.Controls;
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;
using System.Net.Http;
using System.Linq;

namespace ShoppingApp.ViewModels
{
    class PDFReaderViewModel : INotifyPropertyChanged
    {
        private Stream m_pdfDocumentStream;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stream the PDF viewer binds to. Its setter raises PropertyChanged, so the view picks up
        /// the MemoryStream that the constructor's queued fetch assigns later.
        /// </summary>
        public Stream PdfDocumentStream
        {
            get { return m_pdfDocumentStream; }

            set
            {
                m_pdfDocumentStream = value;

                NotifyPropertyChanged("PdfDocumentStream");
            }
        }

        public Command DownloadCommand { get; set; }
        public Command ShareCommand { get; set; }

        /// <summary>
        /// Raw bytes from the last getQueryPDF call. They are null until that call completes, or
        /// when it fails. descargarPDF writes these bytes as they are, so a download started before
        /// the fetch ends passes null to DownloadFile.
        /// </summary>
        public byte[] stream { get; set; }

        /// <summary>
        /// These public auto-properties back the notifying properties below. Assigning one of them
        /// directly raises no PropertyChanged.
        /// </summary>
        public bool _esWeb { get; set; }
        public bool esWeb
        {
            get { return _esWeb; }
            set
            {
                _esWeb = value;
                NotifyPropertyChanged("esWeb");
            }
        }

        public string _nombrePDF { get; set; }
        public string nombrePDF
        {
            get { return _nombrePDF; }
            set
            {
                _nombrePDF = value;
                NotifyPropertyChanged("nombrePDF");
            }
        }

        public bool _esPDF { get; set; }
        public bool esPDF
        {
            get { return _esPDF; }
            set
            {
                _esPDF = value;
                NotifyPropertyChanged("esPDF");
            }
        }

        public string _PaginaWeb { get; set; }
        public string PaginaWeb
        {
            get { return _PaginaWeb; }
            set
            {
                _PaginaWeb = value;
                NotifyPropertyChanged("PaginaWeb");
            }
        }

        /// <summary>
        /// Platform service resolved through DependencyService when the view model is created. It
        /// supplies GetRuta and DownloadFile for the save and share paths.
        /// </summary>
        public IDownloader downloader = DependencyService.Get<IDownloader>();

        public PDFReaderViewModel()
        {
            esPDF = true;
            esWeb = false;
            // Catalogue names are stored without an extension, and ".pdf" is appended at every use
            // further down. The invoice PDF value is used unchanged.
            if (ShoppingApp.Controls.AllArticulos.objSelectCatPDFyes)
            {
                nombrePDF = ShoppingApp.Controls.AllArticulos.objSelectCatPDF.Nombre;
            }
            else
            {
                nombrePDF = ShoppingApp.Controls.AllArticulos.objSelectFac.PDF;
            }
            DownloadCommand = new Command(descargarPDF);
            ShareCommand = new Command(compartirPDF);

            try
            {
                // The constructor cannot await, so the fetch is queued on the main thread and the
                // constructor returns before any bytes arrive. This catch only covers the queuing
                // step. Failures inside the lambda are handled by getQueryPDF itself.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    stream = await getQueryPDF();
                    // A null result means getQueryPDF has already shown an alert, so the page is
                    // closed instead of showing an empty viewer.
                    if (stream != null)
                    {
                        PdfDocumentStream = new MemoryStream(stream);
                    }
                    else
                        await Application.Current.MainPage.Navigation.PopAsync();
                });
            }
            catch (Exception ex)
            {
                Application.Current.MainPage.DisplayAlert("Error", $"No se ha podido cargar el PDF: {ex.Message}" + "----" + ex.StackTrace, "Aceptar");
            }
        }

        /// <summary>
        /// Builds the request from shared state only, which is why it can be static. It returns the
        /// response body on success. On a non-success status or an exception it shows an alert and
        /// returns null.
        /// </summary>
        public static async Task<byte[]> getQueryPDF()
        {
            try
            {
                HttpClient httpClient = new HttpClient();
                // A new HttpClient is created on every call with base address IPClient.IP. Each
                // request path starts with IPClient.Ruta.
                httpClient.BaseAddress = new System.Uri(IPClient.IP);
                HttpResponseMessage response = null;
                if (ShoppingApp.Controls.AllArticulos.objSelectCatPDFyes)
                {
                    // The catalogue name plus ".pdf" goes into the query string by plain
                    // concatenation, with no URL encoding.
                    response = await httpClient.GetAsync(IPClient.Ruta + "/api/Catalogo/pdf?nombre=" + ShoppingApp.Controls.AllArticulos.objSelectCatPDF.Nombre + ".pdf");
                }
                else
                {
                    // annoMes is the year followed by a two-digit month. For example, March 2023
                    // gives "2023" + "0" + "3" = "202303", and November 2023 gives "202311".
                    String annoMes = ShoppingApp.Controls.AllArticulos.objSelectFac.Fecha.Year.ToString();
                    if (ShoppingApp.Controls.AllArticulos.objSelectFac.Fecha.Month.ToString().Length == 1)
                    {
                        annoMes += "0";
                        annoMes += ShoppingApp.Controls.AllArticulos.objSelectFac.Fecha.Month.ToString();
                    }
                    else
                    {
                        annoMes += ShoppingApp.Controls.AllArticulos.objSelectFac.Fecha.Month.ToString();
                    }
                    response = await httpClient.GetAsync(IPClient.Ruta + "/api/Facturas/pdf?id=" + ShoppingApp.Controls.AllArticulos.objSelectFac.PDF + "&annoMes=" + annoMes);
                }

                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadAsByteArrayAsync();
                }
                else
                {
                    // A 400 response is reported as a PDF that does not exist. Any other failing
                    // status gets a generic load-error alert.
                    if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                    {
                        await Application.Current.MainPage.DisplayAlert("Info", $"El PDF seleccionado no existe", "Vale");
                        return null;
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("Info", $"Error en la carga del PDF", "Vale");
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from building the URI, ends here. The alert shows
                // its message and stack trace.
                await Application.Current.MainPage.DisplayAlert("Info", ex.Message + "----" + ex.StackTrace, "Vale");
                return null;
            }
        }

        /// <summary>
        /// Shares a previously saved copy of the current PDF. If that copy is not found, it asks
        /// the user whether to download it first.
        /// </summary>
        private void compartirPDF()
        {
            if (ShoppingApp.Controls.AllArticulos.objSelectCatPDFyes)
            {
                // GetRuta is called with the file name before the permission check. Its result is
                // not used here; the folder searched below is read from objSelectCatPDFRuta.
                downloader.GetRuta(ShoppingApp.Controls.AllArticulos.objSelectCatPDF.Nombre + ".pdf");
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (await PERMISOS())
                    {
                        // If the folder is missing, the empty array skips the loop, so found stays
                        // false and the download prompt appears.
                        string[] paths = Directory.Exists(ShoppingApp.Controls.AllArticulos.objSelectCatPDFRuta) ? Directory.GetFiles(ShoppingApp.Controls.AllArticulos.objSelectCatPDFRuta) : new string[0];
                        {
                            bool found = false;
                            for (int i = 0; i < paths.Count(); i++)
                            {
                                // Matches exact path strings joined with "/". For example, folder
                                // "/docs" and name "Cat1" must match the listed entry
                                // "/docs/Cat1.pdf" character for character.
                                if (paths[i] == ShoppingApp.Controls.AllArticulos.objSelectCatPDFRuta + "/" + ShoppingApp.Controls.AllArticulos.objSelectCatPDF.Nombre + ".pdf")
                                {
                                    await Xamarin.Essentials.Share.RequestAsync(new ShareFileRequest
                                    {
                                        Title = $"PDF factura: {ShoppingApp.Controls.AllArticulos.objSelectCatPDF.Nombre}",
                                        File = new ShareFile(ShoppingApp.Controls.AllArticulos.objSelectCatPDFRuta + "/" + ShoppingApp.Controls.AllArticulos.objSelectCatPDF.Nombre + ".pdf")
                                    });

                                    found = true;
                                }
                            }

                            // No matching file was found. Accepting the prompt runs descargarPDF,
                            // which saves the bytes currently held in `stream`.
                            if (!found)
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    if (await Application.Current.MainPage.DisplayAlert("Error", "No se encuentra el archivo. Desea descargarlo?", "Aceptar", "Cancelar"))
                                    {
                                        descargarPDF();
                                    }
                                });
                            }
                        }
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("Error", "Se debe aceptar el permiso de almacenamiento antes de poder descargar", "Aceptar");
                    }
                });
            }
            else
            {
                // The invoice branch follows the same flow, but uses objSelectFacRuta and the PDF
                // value without adding ".pdf".
                downloader.GetRuta(ShoppingApp.Controls.AllArticulos.objSelectFac.PDF);
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (await PERMISOS())
                    {
                        string[] paths = Directory.Exists(ShoppingApp.Controls.AllArticulos.objSelectFacRuta) ? Directory.GetFiles(ShoppingApp.Controls.AllArticulos.objSelectFacRuta) : new string[0];
                        {
                            bool found = false;
                            for (int i = 0; i < paths.Count(); i++)
                            {
                                if (paths[i] == ShoppingApp.Controls.AllArticulos.objSelectFacRuta + "/" + ShoppingApp.Controls.AllArticulos.objSelectFac.PDF)
                                {
                                    await Xamarin.Essentials.Share.RequestAsync(new ShareFileRequest
                                    {
                                        Title = $"PDF factura: {ShoppingApp.Controls.AllArticulos.objSelectFac.PDF}",
                                        File = new ShareFile(ShoppingApp.Controls.AllArticulos.objSelectFacRuta + "/" + ShoppingApp.Controls.AllArticulos.objSelectFac.PDF)
                                    });

                                    found = true;
                                }
                            }

                            if (!found)
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    if (await Application.Current.MainPage.DisplayAlert("Error", "No se encuentra el archivo. Desea descargarlo?", "Aceptar", "Cancelar"))
                                    {
                                        descargarPDF();
                                    }
                                });
                            }
                        }
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("Error", "Se debe aceptar el permiso de almacenamiento antes de poder descargar", "Aceptar");
                    }
                });
            }
        }

        /// <summary>
        /// After a permission check, passes the fetched bytes and the file name to DownloadFile.
        /// The bool it returns chooses between the success alert and the failure alert.
        /// </summary>
        private void descargarPDF()
        {

            Device.BeginInvokeOnMainThread(async () =>
            {
                if (await PERMISOS())
                {
                    if (ShoppingApp.Controls.AllArticulos.objSelectCatPDFyes)
                    {
                        if (downloader.DownloadFile(stream, ShoppingApp.Controls.AllArticulos.objSelectCatPDF.Nombre + ".pdf"))
                        {
                            await Application.Current.MainPage.DisplayAlert("Descarga de ficheros", "Fichero guardado correctamente", "Aceptar");
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert("Descarga de ficheros", "Error en el proceso de guardado", "Aceptar");
                        }
                    }
                    else
                    {
                        if (downloader.DownloadFile(stream, ShoppingApp.Controls.AllArticulos.objSelectFac.PDF))
                        {
                            await Application.Current.MainPage.DisplayAlert("Descarga de ficheros", "Fichero guardado correctamente", "Aceptar");
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert("Descarga de ficheros", "Error en el proceso de guardado", "Aceptar");
                        }
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Error", "Se debe aceptar el permiso de almacenamiento antes de poder descargar", "Aceptar");
                }
            });
        }

        /// <summary>
        /// On iOS this returns true without asking. On every other platform it checks storage
        /// permission, requests it if not granted, then checks again. Only the second check decides
        /// the result.
        /// </summary>
        public static async Task<bool> PERMISOS()
        {
            bool esIOS = false;

            // Only iOS is told apart here. Android, UWP and any other platform all take the
            // permission path.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    esIOS = true;
                    break;
                case Device.Android:
                    esIOS = false;
                    break;
                case Device.UWP:
                    esIOS = false;
                    break;
                default:
                    esIOS = false;
                    break;
            }

            if (esIOS == false)
            {
                PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

                if (status != PermissionStatus.Granted)
                {
                    await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Storage });
                }

                // The request call's return value is not used, so the status is read again. True
                // comes back only if the user granted access.
                PermissionStatus status2 = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

                if (status2 != PermissionStatus.Granted)
                    return false;
                else
                    return true;
            }
            else { return true; }
        }


        /// <summary>
        /// With no argument, CallerMemberName fills in the calling member's name. The properties
        /// above pass their names explicitly.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises the same event, but always needs an explicit name. It is virtual, so a subclass
        /// can override it.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
