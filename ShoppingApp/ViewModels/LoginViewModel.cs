/*
 * Runs the login form; the page hands in its user and password entries, error label and remember
 * check box, which are prefilled from Settings at construction. The login command first checks the
 * API version. It then posts the credentials either to the commercial endpoint, replacing MainPage
 * on success, or to the customer endpoint. The customer endpoint returns a code that is used to
 * fetch the customer record into ActiveUser.user, after which the article list and cart are
 * cleared and the Loading page is pushed. aiEnabled drives the busy indicator. Login failures are
 * written into lblError, while a version mismatch shows an alert. Credentials go to Settings only
 * while the remember box is checked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using ModelsDORVIVIO.Models;
using Newtonsoft.Json;
using ShoppingApp.Views;
using ShoppingApp;
using ShoppingApp.Controls;
using Syncfusion.ListView.XForms;
using static ShoppingApp.App;
using Xamarin.Essentials;
using Plugin.Settings.Abstractions;
using Plugin.Settings;

namespace ShoppingApp.ViewModels
{
    class LoginViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public Command OnButtonClicked { get; set; }
        public Command OnbuttonClickedReg { get; set; }
        /// <summary>
        /// Last error text written to lblError; PostRequestAsync also returns it to its caller.
        /// </summary>
        public string error;
        public bool _aiEnabled { get; set; }
        /// <summary>
        /// Busy flag for the activity indicator; Cargando sets it true and FinCargando false around
        /// each login attempt.
        /// </summary>
        public bool aiEnabled
        {
            get => _aiEnabled;
            set
            {
                _aiEnabled = value;
                OnPropertyChanged("aiEnabled");
            }
        }
        public string _imageLogo { get; set; }
        public string imageLogo
        {
            get => _imageLogo;
            set
            {
                _imageLogo = value;
                OnPropertyChanged("imageLogo");
            }
        }
        /// <summary>
        /// These controls come from the page and are written directly, so this class sets their
        /// text, visibility and check state itself.
        /// </summary>
        public Entry txtUser { get; set; }
        public Entry txtPass { get; set; }
        public Label lblError { get; set; }
        public CheckBox switchRecordad { get; set; }
        public Command ClickOn { get; set; }
        public double _version { get; set; }
        public double version
        {
            get => _version;
            set
            {
                _version = value;
                OnPropertyChanged("version");
            }
        }

        /// <summary>
        /// Login payload; on a customer login GetDatosCliente replaces it with the server's record,
        /// and that record is what ends up in ActiveUser.user.
        /// </summary>
        public Usuario datos = new Usuario();
        public LoginViewModel(Entry txtUser, Label lblError, Entry txtPass, CheckBox switchRecordad)
        {
            version = 2;
            imageLogo = "Renlenia.png";
            this.txtUser = txtUser;
            this.txtPass = txtPass;
            this.lblError = lblError;
            this.switchRecordad = switchRecordad;
            aiEnabled = false;
            // OnButtonClicked runs the login, OnbuttonClickedReg opens registration and ClickOn
            // toggles the remember box.
            OnButtonClicked = new Command(ClickOnButton);
            OnbuttonClickedReg = new Command(ClickOnButtonReg);
            ClickOn = new Command(onClick);
            // Prefill runs last so the controls assigned above are set before Settings values are
            // written into them.
            cargarLogin();
        }

 
// REGISTRO
        private void ClickOnButtonReg(object obj)
        {
                // Pushes the registration page onto the current MainPage's navigation stack from
                // the main thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new RegisterPage());
                });
        }
        private void onClick(object obj)
        {
            // Flips the remember check box, so a tap on another element bound to ClickOn can
            // toggle it.
            if (switchRecordad.IsChecked)
            {
                switchRecordad.IsChecked = false;
            }
            else
            {
                switchRecordad.IsChecked = true;
            }
        }
        private void cargarLogin()
        {
            txtUser.Text = Settings.UserName;
            txtPass.Text = Settings.UserPassword;
            // Checks the remember box when either stored value differs from the empty string (a
            // null stored value counts), or when datos still has no user or password.
            if (Settings.UserName != "" || Settings.UserPassword != "" || datos.UsrWeb == null || datos.PwdWeb == null)
            {
                switchRecordad.IsChecked = true;
            }
        }

// BOTON CLICK
        public void ClickOnButton()
        {

            Device.BeginInvokeOnMainThread(async () =>
            {
                    
                // The version check comes before anything else. On false, including when
                // getVersionApi caught an exception and already filled lblError, the mismatch
                // alert below is shown as well.
                if (await getVersionApi())
                {
                    this.lblError.IsVisible = false;
                    Cargando();
                    string respuesta = "";
                    datos.UsrWeb = this.txtUser.Text.ToString();
                    datos.PwdWeb = this.txtPass.Text.ToString();
                    // Empty fields stop here with an error and the indicator turned off, and no
                    // request is sent.
                    if (datos.UsrWeb == "" || datos.PwdWeb == "")
                    {
                        error = "Error: Debe rellenar los campos antes de validar";
                        lblError.Text = error;
                        this.lblError.IsVisible = true;
                        FinCargando();
                    }
                    else if (datos.UsrWeb.Contains("c/"))
                    {
                        // A user name containing c/ takes the commercial path and loses its first
                        // two characters, so c/ana is sent as ana. txtUser.Text keeps the prefix,
                        // and that full text is what gets saved in Settings, so the next prefill
                        // restores c/ana.
                        datos.UsrWeb = datos.UsrWeb.Remove(0, 2);
                        if (await PostRequestAsyncCom(datos))
                        {
                            // Reached only on success; a failed commercial call has already shown
                            // its error and stopped the indicator.
                            Application.Current.MainPage = new MenuInicioComercial();
                            if (switchRecordad.IsChecked)
                            {
                                Settings.UserName = txtUser.Text;
                            }
                            if (switchRecordad.IsChecked)
                            {
                                Settings.UserPassword = txtPass.Text;
                            }
                        }
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {

                            respuesta = await PostRequestAsync(datos);
                            try
                            {
                                // The customer endpoint's body is parsed as the customer code. An
                                // error text fails Convert.ToInt32 and lands in the general catch
                                // below, which shows it. For example, a failure body
                                // {"Message":"Clave incorrecta"} reaches here as Clave incorrecta
                                // and is displayed.
                                datos.Codigo = Convert.ToInt32(respuesta);
                                // Replaces datos with the server record for that code before it is
                                // stored as the active user.
                                await GetDatosCliente(datos.Codigo);
                                ActiveUser.user = datos;
                                if (switchRecordad.IsChecked)
                                {
                                    Settings.UserName = txtUser.Text;
                                }
                                if (switchRecordad.IsChecked)
                                {
                                    Settings.UserPassword = txtPass.Text;
                                }
                                // Clears the article list, cart and total so nothing from an
                                // earlier session carries over to this user.
                                AllArticulos.objAll.Clear();
                                CarritoLista.carro.Clear();
                                CarritoLista.Total = 0;
                                // The search totals are loaded and awaited only when
                                // IPClient.BuscadorGeneral is set.
                                if (IPClient.BuscadorGeneral)
                                {
                                    await GetTotalArticulosSearch();
                                }
                                // The indicator is stopped before the Loading page is pushed.
                                FinCargando();
                                await Application.Current.MainPage.Navigation.PushAsync(new Loading());


                            }
                            catch (NullReferenceException)
                            {
                                // A NullReferenceException anywhere in the block above is reported
                                // as unfilled fields.
                                error = "Error: Debe rellenar los campos antes de validar";
                                lblError.Text = error;
                                FinCargando();
                                this.lblError.IsVisible = true;
                            }
                            catch (Exception)
                            {
                                // Shows respuesta, which holds either the stripped server message
                                // or the Error: text PostRequestAsync returned after an exception.
                                lblError.Text = respuesta;
                                FinCargando();
                                this.lblError.IsVisible = true;
                            }

                        });

                    }            
                    }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Error", "La versión de la aplicación no se corresponde con la de la API", "Aceptar");
                }
            });
        }

        /// <summary>
        /// Reads the body of /api/Version as a double and compares it with IPClient.VersionApi by
        /// exact equality. A non-success status returns false. Any exception, such as a body that
        /// does not parse, is shown in lblError and also returns false.
        /// </summary>
        private async Task<bool> getVersionApi()
        {
            try
            {
                HttpClient client = new HttpClient();
                client.BaseAddress = new Uri(IPClient.IP);
                HttpResponseMessage response = await client.GetAsync(IPClient.Ruta + "/api/Version");
                if (response.IsSuccessStatusCode)
                {
                    if (Convert.ToDouble(response.Content.ReadAsStringAsync().Result) == IPClient.VersionApi)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                error = "Error: " + e.Message;
                lblError.Text = error;
                this.lblError.IsVisible = true;
                return false;
            }

        }
        private void FinCargando()
        {
            this.aiEnabled = false;
        }
        private void Cargando()
        {
            this.aiEnabled = true;
        }
        /// <summary>
        /// Reads /api/Clientes/{id} and deserializes the response stream with
        /// DataContractJsonSerializer into a new Usuario that replaces datos.
        /// </summary>
        private async Task GetDatosCliente(int id)
        {
            var client = new HttpClient();
            client.BaseAddress = new Uri(ShoppingApp.Controls.IPClient.IP);
            var response = await client.GetAsync(ShoppingApp.Controls.IPClient.Ruta+ "/api/Clientes/" + id);
            var responseStream = await response.Content.ReadAsStreamAsync();
            var serializer = new DataContractJsonSerializer(typeof(Usuario));
            datos = (Usuario)serializer.ReadObject(responseStream);
        }

// POST
        private async Task<string> PostRequestAsync(Usuario datos)
        {
            // Posts datos as JSON to /api/Clientes. On success the raw body is returned for the
            // caller to parse. On failure the quotes, braces and Message: are stripped, so
            // {"Message":"Clave incorrecta"} becomes Clave incorrecta. An exception fills lblError
            // and returns the same Error: text, which then fails parsing in ClickOnButton and is
            // shown again.
            try
            {
                HttpClient cliente = new HttpClient();
                cliente.BaseAddress = new Uri(ShoppingApp.Controls.IPClient.IP);
                var getDatos = new StringContent(JsonConvert.SerializeObject(datos), Encoding.UTF8, "application/json");
                var consulta = await cliente.PostAsync(IPClient.Ruta + "/api/Clientes", getDatos);
                if (consulta.IsSuccessStatusCode)
                {
                    var respuesta = consulta.Content.ReadAsStringAsync().Result;
                    return respuesta;
                }
                else
                {
                    var respuesta = consulta.Content.ReadAsStringAsync().Result;
                    return respuesta.Replace("\"", "").Replace("{", "").Replace("}", "").Replace("Message:", "");

                }
            }
            catch (Exception e)
            {
                error = "Error: " + e.Message;
                lblError.Text = error;
                FinCargando();
                this.lblError.IsVisible = true;
                return error;
            }


        }

        /// <summary>
        /// Posts datos to /api/Clientes/Comercial. On success the body, with its quotes removed
        /// ("ABC" becomes ABC), is stored in ActiveUser.Comercial. Any failure shows an error in
        /// lblError, stops the indicator and returns false.
        /// </summary>
        private async Task<bool> PostRequestAsyncCom(Usuario datos)
        {
            try
            {
                HttpClient cliente = new HttpClient();
                cliente.BaseAddress = new Uri(ShoppingApp.Controls.IPClient.IP);
                var getDatos = new StringContent(JsonConvert.SerializeObject(datos), Encoding.UTF8, "application/json");
                var consulta = await cliente.PostAsync(IPClient.Ruta + "/api/Clientes/Comercial", getDatos);
                if (consulta.IsSuccessStatusCode)
                {
                    var respuesta = consulta.Content.ReadAsStringAsync().Result;
                    ActiveUser.Comercial = respuesta.Replace("\"", "");
                    return true;
                }
                else
                {
                    error = "Error: Usuario o contraseña incorrecta/s, pruebe de nuevo mas tarde.";
                    lblError.Text = error;
                    FinCargando();
                    this.lblError.IsVisible = true;
                    return false;
                }
            }
            catch (Exception e)
            {
                error = "Error: " + e.Message;
                lblError.Text = error;
                FinCargando();
                this.lblError.IsVisible = true;
                return false;
            }

        }
        /// <summary>
        /// Raises PropertyChanged with the caller's name when none is given; the properties above
        /// go through OnPropertyChanged with explicit names instead.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
