/*
 * Shows the signed-in user to a view and signs them out. The constructor reads ActiveUser.user
 * once: it sets the button caption according to whether Nombre is null, and it publishes the user
 * through item, which raises PropertyChanged. LogOut empties the shared cart, zeroes its total and
 * replaces the main page with a new navigation root.
 */
using ModelsDORVIVIO.Models;
using ShoppingApp.Controls;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace ShoppingApp.ViewModels
{
    public class UserViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public Command LogOut { get; set; }
        public string btnInicio { get; set; }
        public Usuario _item { get; set; }

        public Usuario item
        {
            get
            {
                return _item;
            }
            set
            {
                _item = value;
                OnPropertyChanged(nameof(item));
            }
        }

        public UserViewModel()
        {
            LogOut= new Command(logout);
            cargarUser();
        }
        private void cargarUser()
        {
            // ActiveUser.user must be non-null here. btnInicio raises no change event, so a bound
            // view only sees the value set during construction.
            if (ActiveUser.user.Nombre == null)
            {
                btnInicio = "Iniciar Sesión";
            }
            else
            {
                btnInicio = "Cerrar Sesión";
            }

            item = ActiveUser.user;
        }

        private void logout()
        {
            CarritoLista.carro.Clear();
            CarritoLista.Total = 0;
            // The alert is not awaited. The new MainPage replaces the Shell while the alert is
            // still showing.
            Application.Current.MainPage.DisplayAlert("Info", "Cerrar sesión completado", "Vale");
            Application.Current.MainPage = new NavigationPage(new MainPage());
        }



        void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }



    }

}
