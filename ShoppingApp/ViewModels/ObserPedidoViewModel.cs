/*
 * View model for an order-notes screen. It keeps the notes editor at no more than 100 characters.
 * When its command runs, it saves the text and either opens the delivery-date page or submits the
 * order straight away. A submission builds a FechaEntregaViewModel from new, empty controls and
 * posts with an empty string. If that succeeds, it empties the cart, shows a confirmation, and
 * closes the modal and the page beneath it.
 */
using ModelsDORVIVIO.Models;
using Newtonsoft.Json;
using ShoppingApp.Controls;
using ShoppingApp.Views;
using Syncfusion.XForms.ComboBox;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms;


namespace ShoppingApp.ViewModels
{
    class ObserPedidoViewModel : INotifyPropertyChanged
    {
        #region Constructor
        public Editor txtObser;
        public event PropertyChangedEventHandler PropertyChanged;
        public ObserPedidoViewModel(Editor txtObser)
        {
            this.txtObser = txtObser;
            // The length cap applies to this editor from construction onward, because the handler
            // is never unsubscribed.
            txtObser.TextChanged += TxtObser_TextChanged;
            this.nxtPage = new Command(siguiente);            
        }

        #endregion

        // command button initialize
        public Command nxtPage { get; set; }
        // command functions
        async void siguiente()
        {
            // The notes go into shared static state before any navigation or submission.
            AllArticulos.objObserPedido = this.txtObser.Text;
            ParametroPropioCliente parametrosCliente = await App.getCliente();

            // When this configuration flag is off, no date is ever asked for and the order is
            // submitted at once.
            if (Configuracion.fechaFinCompra)
            {
                if(ActiveUser.user.GrupoOferta!= parametrosCliente.GrupoOferta)//si el cliente es de ofertas no pregunta la fecha
                    await Application.Current.MainPage.Navigation.PushModalAsync(new FechaEntrega());
                else
                    finPedido();
            }
            else
            {
                finPedido();
            }
            
        }

        void finPedido()
        {
            var comboBox = new SfComboBox
            {                
            };

            var dateselect = new DatePicker { };

            // New, unselected controls are passed, so nothing chosen on a visible date page feeds
            // this request.
            FechaEntregaViewModel fechaE = new FechaEntregaViewModel(comboBox, dateselect);
            Device.BeginInvokeOnMainThread(async () =>
            {
                // If the post returns false, the cart is left as it is and no page is closed.
                if (await fechaE.PostRequestAsync(string.Empty))
                {
                    CarritoLista.carro.Clear();
                    CarritoLista.Total = 0;
                    await Application.Current.MainPage.DisplayAlert("Info", "Pedido finalizado", "Vale");
                    await Application.Current.MainPage.Navigation.PopModalAsync();
                    await Application.Current.MainPage.Navigation.PopAsync();
                }
            });
        }

        private void TxtObser_TextChanged(object sender, TextChangedEventArgs e)
        {           
            Editor txtObser = sender as Editor;
            string cadena = txtObser.Text;
            // Each event removes only the last character. Assigning Text raises the event again,
            // so a 103-character paste shrinks to 102, then 101, then 100.
            if (cadena.Length > 100)
            {
                cadena = cadena.Remove(cadena.Length - 1);
                txtObser.Text = cadena;
            }
        }


        // Notify Property Changed Method Is Use For To Solve
        // The Problem of Updating The UI
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
