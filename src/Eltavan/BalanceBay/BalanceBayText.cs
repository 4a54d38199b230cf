/*
 * Returns UI strings for a fixed set of keys, with one entry per language in each array. Each
 * array is built on first use and kept in a static cache.
 */
namespace Eltavan.BalanceBay
{
    using System.Collections.Generic;
    using UnityEngine;
    public static class BalanceBayText
    {
        private static readonly Dictionary<string,string[]> Cache = new Dictionary<string,string[]>();
        public static string T(string key)
        {
            // The active language value is clamped to 0..5, so any value outside the six entries
            // falls back to the first or the last string.
            if(Cache.TryGetValue(key,out var strings))return strings[Mathf.Clamp((int)L10n.Active,0,5)];
            switch(key)
            {
                case "hint":strings=new[]{"DISTRIBUA O PESO • Equilibre o piso e salte entre plataformas.","SHIFT YOUR WEIGHT • Balance the deck and jump between platforms.","DISTRIBUYE EL PESO • Equilibra el suelo y salta entre plataformas.","RÉPARTISSEZ LE POIDS • Équilibrez le sol et sautez entre les plateformes.","VERTEILE DAS GEWICHT • Balanciere und springe zur nächsten Plattform.","DISTRIBUISCI IL PESO • Bilancia il piano e salta tra le piattaforme."};break;
                case "quota":strings=new[]{"CLASSIFICADOS","QUALIFIED","CLASIFICADOS","QUALIFIÉS","QUALIFIZIERT","QUALIFICATI"};break;
                case "qualified":strings=new[]{"CLASSIFICADO!","QUALIFIED!","¡CLASIFICADO!","QUALIFIÉ !","QUALIFIZIERT!","QUALIFICATO!"};break;
                case "eliminated":strings=new[]{"TENTE NOVAMENTE","TRY AGAIN","INTÉNTALO DE NUEVO","RÉESSAYEZ","NOCH EINMAL","RIPROVA"};break;
                case "again":strings=new[]{"CORRER NOVAMENTE","RACE AGAIN","CORRER DE NUEVO","RECOMMENCER","ERNEUT RENNEN","CORRI DI NUOVO"};break;
                case "lobby":strings=new[]{"VOLTAR AO MENU","BACK TO MENU","VOLVER AL MENÚ","RETOUR AU MENU","ZUM MENÜ","TORNA AL MENU"};break;
                // An unknown key is returned as its own text and is never cached.
                default:return key;
            }
            Cache[key]=strings;return strings[Mathf.Clamp((int)L10n.Active,0,5)];
        }
    }
}
