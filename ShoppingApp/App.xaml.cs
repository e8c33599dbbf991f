/*
 * Starts the app by showing a first navigation page, then queues setup on the UI thread. The setup
 * builds the named app-wide styles from Estilos values and loads installation settings from a
 * config server into static IPClient and Configuracion fields. It then registers the Syncfusion
 * license and swaps in a fresh main page. getIP must finish before GetTotalArticulosSearch,
 * because that method builds its requests from IPClient.IP and IPClient.Ruta, which getIP sets.
 * getCliente queries the same server for client parameters. All three report failure through
 * alerts or return values rather than by throwing.
 */
using ShoppingApp.Controls;
using ShoppingApp.ViewModels;
using ShoppingApp.Views;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using ModelsDORVIVIO.Models;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.Licensing;

namespace ShoppingApp
{
    public partial class App : Xamarin.Forms.Application
    {
        /// <summary>
        /// Does nothing: InitializeComponent runs in OnStart instead, so nothing from the XAML is
        /// loaded until the app starts.
        /// </summary>
        public App()
        {
        }

        /// <summary>
        /// Sets a page at once so the alerts shown by getIP have a MainPage to appear on. The rest
        /// of the setup runs only after this method has returned.
        /// </summary>
        protected override void OnStart()
        {
            // Handle when your app starts
            InitializeComponent();
            // This first MainPage is a placeholder that receives any config-failure alert and is
            // replaced once setup finishes.
            MainPage = new NavigationPage(new MainPage());

            // The queued work runs later on the UI thread, so styles and configuration are not
            // ready when OnStart returns.
            Device.BeginInvokeOnMainThread(async () =>
            {
                /*
                 * GranFamília empieza desactivada.
                 */
                ShoppingApp.Views.Familia.granfam = false;

                //COMIENZO: Propiedades nuevas 03/12/2019
                Current.Resources = new ResourceDictionary();
                // Styles are added with keys rather than as implicit styles. A control only gets
                // one when it references the key, such as "SoftButton". Because each OnStart
                // starts from a new dictionary, Add never meets a duplicate key here.
                Style buttonStyle = new Style(typeof(Button))
                {
                    Setters =
                        {
                            new Setter()
                            {
                                // Button text color, corner radius and background all come from
                                // Estilos, so restyling means changing those values, not this
                                // code.
                                Property = Button.TextColorProperty,
                                Value = Estilos.buttonTextColor
                            },
                            new Setter()
                            {
                                Property = Button.CornerRadiusProperty,
                                Value = Estilos.buttonCornerRadius
                            },
                            new Setter()
                            {
                                Property = Button.BackgroundColorProperty,
                                Value = Estilos.buttonBackColor
                            }
                        }
                };
                Current.Resources.Add("SoftButton", buttonStyle);

                //Modificado Labelstyle - 06/12/2019
                Style LabelStyle = new Style(typeof(Label))
                {
                    Setters =
                        {
                            new Setter()
                            {
                                Property = Label.TextColorProperty,
                                Value = Estilos.labelTextColor
                            }
                        }
                };
                // "SoftLabel" and "SoftFrameLabel" both target Label but use different text
                // colors, so each label picks one by key.
                Current.Resources.Add("SoftLabel", LabelStyle);

                // Sets Shell colors for title, disabled, unselected and icon foreground, for use
                // by the Shell menus in this app.
                Style ShellStyle = new Style(typeof(Shell))
                {
                    Setters =
                        {
                            new Setter()
                            {
                                Property = Shell.BackgroundColorProperty,
                                Value = Estilos.shellBackColor
                            },
                            new Setter()
                            {
                                Property = Shell.TitleColorProperty,
                                Value = Estilos.shellTitleColor
                            },
                            new Setter()
                            {
                                Property = Shell.DisabledColorProperty,
                                Value = Estilos.shellDisabledColor
                            },
                            new Setter()
                            {
                                Property = Shell.UnselectedColorProperty,
                                Value = Estilos.shellUnselectColor
                            },
                            new Setter()
                            {
                                Property = Shell.ForegroundColorProperty,
                                Value = Estilos.shellIconColor
                            }
                        }
                };
                Current.Resources.Add("SoftShell", ShellStyle);


                // Separators are always shown in fixed gray; only the list background comes from
                // Estilos.
                Style ListViewStyle = new Style(typeof(ListView))
                {
                    Setters =
                        {
                            new Setter()
                            {
                                Property = ListView.SeparatorVisibilityProperty,
                                Value = true
                            },
                            new Setter()
                            {
                                Property = ListView.SeparatorColorProperty,
                                Value = Color.Gray
                            },
                            new Setter()
                            {
                                Property = ListView.BackgroundColorProperty,
                                Value = Estilos.listBackColor
                            }
                        }
                };
                Current.Resources.Add("SoftListView", ListViewStyle);

                Style ImageBtnStyle = new Style(typeof(ImageButton))
                {
                    Setters =
                        {
                            new Setter()
                            {
                                Property = ImageButton.BackgroundColorProperty,
                                Value = Estilos.imageBtnBackColor
                            }
                        }
                };

                Current.Resources.Add("SoftImageBtn", ImageBtnStyle);

                // A single BadgeSetting instance is created and becomes the setter value for every
                // badge view that uses this style. Its background is parsed from the same hex
                // string that the image-button style uses.
                Style BadgeStyle = new Style(typeof(Syncfusion.XForms.BadgeView.SfBadgeView))
                {
                    Setters =
                        {
                            new Setter()
                            {
                                Property = Syncfusion.XForms.BadgeView.SfBadgeView.BadgeSettingsProperty,
                                Value = new Syncfusion.XForms.BadgeView.BadgeSetting()
                                {
                                    BackgroundColor = Color.FromHex(Estilos.imageBtnBackColor),
                                    BadgeType = Syncfusion.XForms.BadgeView.BadgeType.None
                                }
                            }
                        }
                };

                Current.Resources.Add("SoftBadge", BadgeStyle);

                // Frames reuse the button background and corner radius so framed content matches
                // the buttons.
                Style FrameStyle = new Style(typeof(Frame))
                {
                    Setters =
                        {
                            new Setter()
                            {
                                Property = Frame.BackgroundColorProperty,
                                Value = Estilos.buttonBackColor
                            },
                            new Setter()
                            {
                                Property = Frame.CornerRadiusProperty,
                                Value = Estilos.buttonCornerRadius
                            }
                        }
                };
                Current.Resources.Add("SoftFrame", FrameStyle);

                Style FrameLabelStyle = new Style(typeof(Label))
                {
                    Setters =
                        {
                            new Setter()
                            {
                                Property = Label.TextColorProperty,
                                Value = Estilos.FrameLabelTextColor
                            }
                        }
                };
                Current.Resources.Add("SoftFrameLabel", FrameLabelStyle);
                //FIN: Propiedades nuevas 03/12/2019


                await getIP();


                // Registration comes after getIP because SyncKey is filled from its response. If
                // getIP failed, SyncKey keeps whatever value it held before.
                SyncfusionLicenseProvider.RegisterLicense(IPClient.SyncKey);

                // Rebuilds the main page after styles and settings exist, so the new MainPage sees
                // the Soft* resources and the loaded IPClient values.
                MainPage = new NavigationPage(new MainPage());
            });
        }

        /// <summary>
        /// Fetches this installation's settings from the config server and copies them into static
        /// fields. It returns nothing; on failure it shows an alert instead of throwing.
        /// </summary>
        public static async System.Threading.Tasks.Task getIP()
        {
            // Any exception (DNS, network, bad JSON, a null field, int.Parse) lands in the catch.
            // Fields assigned before the failing line keep their new values.
            try
            {
                var clienteIP = new System.Net.Http.HttpClient();
                // Resolves the server name through DNS, uses the first address returned and fixed
                // port 1234. An empty address list throws and ends in the generic error alert.
                clienteIP.BaseAddress = new System.Uri("http://" + Dns.GetHostAddresses(IPClient.ServidorConfig ?? "config-server.example")[0] + ":1234");

                // The installation id selects which configuration the server returns.
                System.Net.Http.HttpResponseMessage response = await clienteIP.GetAsync("/IPApi/api/IP?idInstalacion=" + IPClient.IDinstalacion);

                if (response.IsSuccessStatusCode)
                {
                    string content = await response.Content.ReadAsStringAsync();
                    ParametroPropio ip = JsonConvert.DeserializeObject<ParametroPropio>(content);
                    IPClient.IP = "http://" + ip.IP.Trim() + ":" + ip.Puerto.Trim();
                    IPClient.Ruta = "/" + ip.NombreAPI.Trim();
                    // Only the exact string "1" counts as true. Any other value, including null, "
                    // 1" or "true", gives false, because these fields are not trimmed.
                    IPClient.VerOfertas = ip.VerOfertas == "1" ? true : false;
                    IPClient.VerNovedades = ip.VerNovedades == "1" ? true : false;
                    IPClient.VerDestacados = ip.VerDestacados == "1" ? true : false;
                    IPClient.VerFormatos = ip.VerFormatos == "1" ? true : false;
                    IPClient.VerFavoritos = ip.VerFavoritos == "1" ? true : false;
                    IPClient.CajasPesos = ip.CajasPesos == "1" ? true : false;
                    IPClient.GranFamilias = ip.GranFamilia == "1" ? true : false;

                    IPClient.OcultarPrecios = ip.OcultarPrecios == "1" ? true : false;
                    IPClient.OcultasFotosHistorico = ip.OcultasFotosHistorico == "1" ? true : false;
                    IPClient.OfertasGenericas = ip.OfertasGenericas == "1" ? true : false;
                    IPClient.ActivarClientes = ip.ActivarClientes == "1" ? true : false;
                    // This flag is inverted: "1" sets BloquearKilos to false, and any other value
                    // sets it to true.
                    IPClient.BloquearKilos = ip.BloquearKilos == "1" ? false : true;
                    IPClient.BuscadorGeneral = ip.BuscadorGeneral == "1" ? true : false;

                    // int.Parse throws on a null or non-numeric value. When it does,
                    // LimitSearchByTablet, SyncKey and the three Configuracion flags below are
                    // left unchanged.
                    IPClient.MesesPedFac = int.Parse(ip.MesesPedFac);
                    IPClient.LimitSearchByTablet = ip.LimitSearchByTablet == "1" ? true : false;
                    IPClient.SyncKey = ip.SyncKey;

                    // TrimEnd lets trailing spaces such as "1  " count as true. A null value
                    // throws and goes to the catch.
                    Configuracion.unidadesEditables = ip.unidadesEditables.TrimEnd() == "1" ? true : false;
                    Configuracion.fechaFinCompra = ip.fechaFinCompra.TrimEnd() == "1" ? true : false;
                    Configuracion.CodigoEnProducto = ip.CodigoEnProducto.TrimEnd()== "1" ? true : false;

                }
                else
                {
                    // On a non-success status no field is changed; the user only sees this alert.
                    await Application.Current.MainPage.DisplayAlert("Info", "Error en la carga de las IP's", "Vale");
                }


            }
            catch (Exception)
            {
                // Shows one fixed message in two languages, whatever exception occurred.
                await Application.Current.MainPage.DisplayAlert("Error", "NO HA SIDO POSIBLE CONECTAR -- KONEKTATZEA EZINEZKOA IZAN DA", "Vale");
            }
        }

        /// <summary>
        /// Downloads the list of searchable articles into AllArticulos.objSearchAll. Returns true
        /// on success and false on a non-success status or any exception, without any alert. Needs
        /// getIP to have set IPClient.IP and Ruta first; a null IP makes the Uri constructor throw,
        /// so the method returns false.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> GetTotalArticulosSearch()
        {
            try
            {
                
                var cliente = new System.Net.Http.HttpClient();
                cliente.BaseAddress = new System.Uri(IPClient.IP);

                System.Net.Http.HttpResponseMessage response;
                // When LimitSearchByTablet is set, the query adds limitTablet=S so the server
                // returns only the restricted list.
                if (IPClient.LimitSearchByTablet)
                    response = await cliente.GetAsync(IPClient.Ruta + "/api/Articulos/getSearchableArticulos?limitTablet=S");
                else
                    response = await cliente.GetAsync(IPClient.Ruta + "/api/Articulos/getSearchableArticulos");

                if (response.IsSuccessStatusCode)
                {
                    string content = await response.Content.ReadAsStringAsync();

                    // The empty collection stays in place if deserialization throws; otherwise the
                    // parsed collection replaces it.
                    AllArticulos.objSearchAll = new System.Collections.ObjectModel.ObservableCollection<ModelsDORVIVIO.Models.Articulos>();
                    AllArticulos.objSearchAll = JsonConvert.DeserializeObject<System.Collections.ObjectModel.ObservableCollection<ModelsDORVIVIO.Models.Articulos>>(content);
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Asks the config server for this installation's client parameters. Returns the parsed
        /// object, or null after showing an alert, so callers must check for null.
        /// </summary>
        public static async System.Threading.Tasks.Task<ParametroPropioCliente> getCliente()
        {
            try
            {
                var cliente = new System.Net.Http.HttpClient();
                // Unlike getIP, this puts ServidorConfig straight into the URI with no DNS lookup,
                // and uses a different fallback host when it is null.
                cliente.BaseAddress = new System.Uri("http://" + (IPClient.ServidorConfig ?? "203.0.113.10") + ":1234");

                System.Net.Http.HttpResponseMessage responseCliente = await cliente.GetAsync("/IPApi/api/Cliente?IdInstalacion=" + IPClient.IDinstalacion);

                if (responseCliente.IsSuccessStatusCode)
                {
                    string content = await responseCliente.Content.ReadAsStringAsync();

                    return JsonConvert.DeserializeObject<ParametroPropioCliente>(content);
                }
                else
                {
                    // Shows the same alert text that getIP uses for its own failure.
                    await Application.Current.MainPage.DisplayAlert("Info", "Error en la carga de las IP's", "Vale");
                    return null;
                }
                
                
            }
            catch(Exception ex)
            {
                // Shows the raw exception message and stack trace to the user before returning
                // null.
                await Application.Current.MainPage.DisplayAlert("Info", ex.Message + "----" + ex.StackTrace, "Vale");

                return null;
            }
        }
    }
}
