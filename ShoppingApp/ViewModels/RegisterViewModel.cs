/*
 * Builds a new customer from the form controls passed in at construction and sends it to the
 * server. The RegistroCliente command runs GrabarUsuario, which checks the required fields and the
 * password length. It then builds a Cliente from the entries and the selected Pais, and passes it
 * to PostNuevoCliente together with the customer parameters returned by App.getCliente.
 * PostNuevoCliente wraps both in a newClient, posts them as JSON under IPClient's address and
 * returns the reply, or a ServiceUnavailable reply if an exception is thrown. On success the user
 * sees a confirmation and navigation returns to the root page; otherwise empty entries turn red
 * and an alert explains the error.
 */
using System;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.ComponentModel;
using Xamarin.Forms;
using Newtonsoft.Json;
using ShoppingApp.Controls;
using ModelsDORVIVIO.Models;
using System.Collections.Generic;
using Syncfusion.XForms.ComboBox;
using Newtonsoft.Json.Linq;

namespace ShoppingApp.ViewModels
{
	public class RegisterViewModel :INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// The view hands over its own controls, so this class reads their Text and sets their
		/// BackgroundColor directly instead of going through bindings.
		/// </summary>
		public Entry txtUser { get; set; }
        public Entry txtPassword { get; set; }
        public Entry txtDireccion { get; set; }
        public Entry txtNombre { get; set; }
        public Entry txtApellidos { get; set; }
        public SfComboBox ComboPais { get; set; }
        public Entry txtCiudad { get; set; }
        public Entry txtEmail { get; set; }
        public Entry txtTelefono { get; set; }
        public Entry txtCodPost { get; set; }
        public Entry txtNif { get; set; }
        /// <summary>
        /// Bound by the view; each Execute runs GrabarUsuario with the command parameter, which
        /// GrabarUsuario does not read.
        /// </summary>
        public Command RegistroCliente { get; set; }
        public List<Pais> listaPaises { get; set; }
        /// <summary>
        /// Shared with PostNuevoCliente, which stores each server reply here.
        /// </summary>
        public HttpResponseMessage response = new HttpResponseMessage();

		/// <summary>
		/// Only stores references to the view's controls. GrabarUsuario dereferences every Entry
		/// and ComboPais without checks, so each argument must be non-null.
		/// </summary>
		public RegisterViewModel(Entry txtUser, Entry txtPassword, Entry txtDireccion, Entry txtNombre,
            Entry txtApellidos, SfComboBox ComboPais, Entry txtCiudad, Entry txtEmail, Entry txtTelefono, Entry txtNif,
            Entry txtCodPost, List<Pais> listaPaises)
        {
            this.txtUser = txtUser;
            this.txtPassword = txtPassword;
            this.txtDireccion = txtDireccion;
            this.txtNombre = txtNombre;
            this.txtApellidos = txtApellidos;
            this.txtEmail = txtEmail;
            this.ComboPais = ComboPais;
            this.listaPaises = listaPaises;
            this.txtCiudad = txtCiudad;
            this.txtCodPost = txtCodPost;
            this.txtTelefono = txtTelefono;
            this.txtNif = txtNif;


            // Uses the Command(Action<object>) overload, so the object passed to Execute arrives
            // as GrabarUsuario's parameter.
            RegistroCliente = new Command(GrabarUsuario);

        }

        /// <summary>
        /// Being async void, it hands control back to the command at its first await; the rest runs
        /// as a continuation that no caller awaits.
        /// </summary>
        public async void GrabarUsuario(object obj)
        {
            // Only user, password, address, name, city, phone, NIF and country are required to post.
            // Surname, email and postal code may be empty, though they are still marked red below
            // when they are.
            if (!string.IsNullOrWhiteSpace(txtUser.Text) && !string.IsNullOrWhiteSpace(txtPassword.Text)
                && !string.IsNullOrWhiteSpace(txtDireccion.Text) && !string.IsNullOrWhiteSpace(txtNombre.Text)
                && !string.IsNullOrWhiteSpace(txtCiudad.Text)
                && !string.IsNullOrWhiteSpace(txtTelefono.Text) && !string.IsNullOrWhiteSpace(txtNif.Text)
                && ComboPais.SelectedItem != null)
            {
                // Length counts UTF-16 characters, spaces included: "abcdef" (6) goes on to the
                // post, while "abc12" (5) goes to the else branch below.
                if (txtPassword.Text.Length >= 6)
                {

                    // Awaited before the customer is built; the result is sent unchanged as the
                    // clienteParam part of the request body.
                    var clienteParam = await App.getCliente();

                    // Optional entries go as they are, possibly empty or null. Pais takes the
                    // Codigo of the selected item, and the cast requires the combo's items to be
                    // Pais objects.
                    Cliente nuevoCliente = new Cliente()
                    {
                        Nombre = txtNombre.Text,
                        Nombre2 = txtApellidos.Text,
                        NIF = txtNif.Text,
                        Domicilio = txtDireccion.Text,
                        Email = txtEmail.Text,
                        Poblacion = txtCiudad.Text,
                        CodPost = txtCodPost.Text,
                        Tlfn1 = txtTelefono.Text,
                        Pais = ((Pais)ComboPais.SelectedItem).Codigo,
                        User = txtUser.Text,
                        Password = txtPassword.Text
                    };

                    // The result is the server's reply or, after an exception, a failed reply
                    // holding the exception's message.
                    HttpResponseMessage response = await PostNuevoCliente(clienteParam, nuevoCliente);

                    if (response.IsSuccessStatusCode)
                    {
                        // Queued on the UI thread. PopToRootAsync runs only after the alert is
                        // dismissed, because both calls are awaited in order.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Application.Current.MainPage.DisplayAlert("Usuario creado", "Usuario creado correctamente", "Ok");
                            await Application.Current.MainPage.Navigation.PopToRootAsync();
                        });
                    }
                    else
                    {
                        // Every required field is non-blank in this branch, so only Apellidos,
                        // CodPost and Email can turn red here. Each filled entry is reset to
                        // Transparent, which clears marks left by an earlier attempt.
                        if (string.IsNullOrEmpty(txtNif.Text))
                        {
                            txtNif.BackgroundColor = Color.FromHex("#FBB0B0");
                        }
                        else
                        {
                            txtNif.BackgroundColor = Color.Transparent;
                        }

                        if (string.IsNullOrEmpty(txtCiudad.Text))
                        {
                            txtCiudad.BackgroundColor = Color.FromHex("#FBB0B0");
                        }
                        else
                        {
                            txtCiudad.BackgroundColor = Color.Transparent;
                        }

                        if (string.IsNullOrEmpty(txtApellidos.Text))
                        {
                            txtApellidos.BackgroundColor = Color.FromHex("#FBB0B0");
                        }
                        else
                        {
                            txtApellidos.BackgroundColor = Color.Transparent;
                        }
                        if (string.IsNullOrEmpty(txtCodPost.Text))
                        {
                            txtCodPost.BackgroundColor = Color.FromHex("#FBB0B0");
                        }
                        else
                        {
                            txtCodPost.BackgroundColor = Color.Transparent;
                        }
                        if (string.IsNullOrEmpty(txtDireccion.Text))
                        {
                            txtDireccion.BackgroundColor = Color.FromHex("#FBB0B0");
                        }
                        else
                        {
                            txtDireccion.BackgroundColor = Color.Transparent;
                        }
                        if (string.IsNullOrEmpty(txtEmail.Text))
                        {
                            txtEmail.BackgroundColor = Color.FromHex("#FBB0B0");
                        }
                        else
                        {
                            txtEmail.BackgroundColor = Color.Transparent;
                        }
                        if (string.IsNullOrEmpty(txtNombre.Text))
                        {
                            txtNombre.BackgroundColor = Color.FromHex("#FBB0B0");
                        }
                        else
                        {
                            txtNombre.BackgroundColor = Color.Transparent;
                        }
                        if (string.IsNullOrEmpty(txtPassword.Text))
                        {
                            txtPassword.BackgroundColor = Color.FromHex("#FBB0B0");
                        }
                        else
                        {
                            txtPassword.BackgroundColor = Color.Transparent;
                        }
                        if (string.IsNullOrEmpty(txtTelefono.Text))
                        {
                            txtTelefono.BackgroundColor = Color.FromHex("#FBB0B0");
                        }
                        else
                        {
                            txtTelefono.BackgroundColor = Color.Transparent;
                        }
                        if (string.IsNullOrEmpty(txtUser.Text))
                        {
                            txtUser.BackgroundColor = Color.FromHex("#FBB0B0");
                        }
                        else
                        {
                            txtUser.BackgroundColor = Color.Transparent;
                        }

                        // Shows the Message property of a JSON error body, else the body as it
                        // came. Reading .Result blocks until the body has arrived.
                        string mensaje = response.Content.ReadAsStringAsync().Result;
                        // A body that is not a JSON object keeps its raw text. For example, the
                        // ServiceUnavailable reply from PostNuevoCliente holds plain exception
                        // text, which fails to parse and is shown unchanged. A JSON object without
                        // Message yields null.
                        try { mensaje = (string)JObject.Parse(mensaje)["Message"]; } catch (JsonReaderException) { }
                        await Application.Current.MainPage.DisplayAlert("Error", mensaje, "Ok");
                    }
                }
                else
                {
                    // Only the password is marked here; the other entries keep whatever colour an
                    // earlier attempt left.
                    txtPassword.BackgroundColor = Color.FromHex("#FBB0B0");
                    await Application.Current.MainPage.DisplayAlert("Error en los datos", "La contraseña debe tener almenos 6 caracteres", "Ok");
                }



            }
            else
            {
                // Reached when a required entry is blank or no country is selected. Each entry
                // turns red if empty and transparent otherwise, so fields filled since the last
                // attempt lose their mark; ComboPais itself is not recoloured.
                if (string.IsNullOrEmpty(txtNif.Text))
                {
                    txtNif.BackgroundColor = Color.FromHex("#FBB0B0");
                }
                else
                {
                    txtNif.BackgroundColor = Color.Transparent;
                }

                if (string.IsNullOrEmpty(txtCiudad.Text))
                {
                    txtCiudad.BackgroundColor = Color.FromHex("#FBB0B0");
                }
                else
                {
                    txtCiudad.BackgroundColor = Color.Transparent;
                }

                if (string.IsNullOrEmpty(txtApellidos.Text))
                {
                    txtApellidos.BackgroundColor = Color.FromHex("#FBB0B0");
                }
                else
                {
                    txtApellidos.BackgroundColor = Color.Transparent;
                }
                if (string.IsNullOrEmpty(txtCodPost.Text))
                {
                    txtCodPost.BackgroundColor = Color.FromHex("#FBB0B0");
                }
                else
                {
                    txtCodPost.BackgroundColor = Color.Transparent;
                }
                if (string.IsNullOrEmpty(txtDireccion.Text))
                {
                    txtDireccion.BackgroundColor = Color.FromHex("#FBB0B0");
                }
                else
                {
                    txtDireccion.BackgroundColor = Color.Transparent;
                }
                if (string.IsNullOrEmpty(txtEmail.Text))
                {
                    txtEmail.BackgroundColor = Color.FromHex("#FBB0B0");
                }
                else
                {
                    txtEmail.BackgroundColor = Color.Transparent;
                }
                if (string.IsNullOrEmpty(txtNombre.Text))
                {
                    txtNombre.BackgroundColor = Color.FromHex("#FBB0B0");
                }
                else
                {
                    txtNombre.BackgroundColor = Color.Transparent;
                }
                if (string.IsNullOrEmpty(txtPassword.Text))
                {
                    txtPassword.BackgroundColor = Color.FromHex("#FBB0B0");
                }
                else
                {
                    txtPassword.BackgroundColor = Color.Transparent;
                }
                if (string.IsNullOrEmpty(txtTelefono.Text))
                {
                    txtTelefono.BackgroundColor = Color.FromHex("#FBB0B0");
                }
                else
                {
                    txtTelefono.BackgroundColor = Color.Transparent;
                }
                if (string.IsNullOrEmpty(txtUser.Text))
                {
                    txtUser.BackgroundColor = Color.FromHex("#FBB0B0");
                }
                else
                {
                    txtUser.BackgroundColor = Color.Transparent;
                }
                // Queued on the main thread and not awaited, so GrabarUsuario returns before the
                // alert appears.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Application.Current.MainPage.DisplayAlert("Error en los datos","Complete todos los campos", "Ok");
                  
                });
            }
        }

        /// <summary>
        /// Every exception inside the try becomes a returned ServiceUnavailable reply instead of
        /// propagating, so the caller only has to check IsSuccessStatusCode.
        /// </summary>
        public async Task<HttpResponseMessage> PostNuevoCliente(ParametroPropioCliente clienteParam, Cliente cliente)
        {
            try
            {
                HttpClient httpClient = new HttpClient();
                // new Uri throws UriFormatException for a malformed IPClient.IP; the catch turns
                // this into a failed reply.
                httpClient.BaseAddress = new Uri(IPClient.IP);
                newClient newClient = new newClient();
                newClient.cliente = cliente;
                newClient.clienteParam = clienteParam;
                // The body is one JSON object whose two properties come from newClient's cliente
                // and clienteParam members, under Json.NET's default naming.
                string json = JsonConvert.SerializeObject(newClient);

                var content = new StringContent(json, Encoding.UTF8, "application/json");
                // Stores the reply in the shared field as well as returning it. A thrown exception
                // skips this assignment, so the field keeps its previous reply.
                response = await httpClient.PostAsync(IPClient.Ruta + "/api/Clientes/Crear", content);
                // Both branches return the same reply; GrabarUsuario reads the status code itself.
                if (response.IsSuccessStatusCode)
                {
                    return await Task.FromResult(response);
                }
                else
                {
                    return await Task.FromResult(response);
                }
            }
            catch (Exception e)
            {
                // No reply: the caller shows the exception's message as a refused request.
                return new HttpResponseMessage(System.Net.HttpStatusCode.ServiceUnavailable) { Content = new StringContent(e.Message) };
            }
        }
        /// <summary>
        /// CallerMemberName supplies the calling member's name, so a property setter can call this
        /// with no argument.
        /// </summary>
        void NotifyPropertyChanged([CallerMemberName]String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Raises the same event as NotifyPropertyChanged but takes the name explicitly. The null
        /// check skips raising it when nothing has subscribed.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        { 
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); 
        }
    }
}
