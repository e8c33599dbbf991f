/*
 * Static application configuration: fixed name, version and API version, plus run-time values such
 * as IP, route, install id and feature flags.
 */
using ModelsDORVIVIO.Models;
using System;

namespace ShoppingApp.Controls
{
    public class IPClient
    {

        public IPClient()
        {

        }

        public static string IP;
        public const string Nombre = "Renlenia Commerce";
        public const string Version = "1.0";
        /// <summary>
        /// Defaults to "00000" and, unlike the consts above, can be reassigned.
        /// </summary>
        public static string IDinstalacion = "00000";
        /// <summary>
        /// Host of the configuration server; when null, getIP and getCliente use the addresses
        /// they name.
        /// </summary>
        public static string ServidorConfig;
        public const double VersionApi = 2.0;
        public static string Ruta;

        //CONFIGURACION
        public static bool VerOfertas;
        /// <summary>
        /// Like VerOfertas, every flag here starts false and MesesPedFac starts at 0 until
        /// assigned.
        /// </summary>
        public static bool VerNovedades;
        public static bool VerDestacados;
        public static bool VerFavoritos;
        public static bool GranFamilias;
        public static bool CajasPesos;
        public static bool VerFormatos;
        public static bool OcultarPrecios;
        public static bool OfertasGenericas;
        public static bool OcultasFotosHistorico;
        public static bool ActivarClientes;
        public static bool BloquearKilos;
        public static int MesesPedFac;
        public static bool LimitSearchByTablet;
        /// <summary>
        /// ArticulosSearchHandler reads this: when false, AllArticulos.notLimit no longer matters
        /// and objSearch is always searched.
        /// </summary>
        public static bool BuscadorGeneral;
        public static string SyncKey;

        //CATALOGOS VISIBLES
        public static Parametros CatVisibles = null;
    }
}
