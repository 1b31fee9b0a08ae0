/*
 * Reduces a terminal JsonResult to the account number and card scheme reported for a sale, taking
 * the scheme from CardAcceptorName and falling back to CardScheme.
 */
using Newtonsoft.Json;
using Resto.Front.Api;
using System;

namespace LormeDor.Plugins.CalleLio.DTO
{
    public class SaleData
    {
        public SaleData(JsonResult jsonResult)
        {
            PrimaryAccountNumber = jsonResult.PrimaryAccountNumber;
            
            try
            {
                // The scheme is the third '|'-separated part, e.g. "X|Y|Z" gives "Z"; fewer than
                // three parts or a null name throws, and the catch logs the whole result before
                // using CardScheme.
                CardScheme = jsonResult.CardAcceptorName.Split('|')[2];
            }
            catch (Exception e)
            {
                PluginContext.Log.Info("SaleData(JsonResult): \n"+JsonConvert.SerializeObject(jsonResult, Formatting.Indented));
                PluginContext.Log.Info($"An error occurred while getting the card scheme from 'CardAcceptorName', scheme will be obtained from 'CardScheme': \n{e}");
                CardScheme = jsonResult.CardScheme;
            }
        }

        public string PrimaryAccountNumber { get; set; }

        public string CardScheme { get; set; }
    }
}
