/*
 * Drives menu-item visibility in bindings. The bound menu id is cut at its first "@", mapped to a
 * screen name and compared with the converter parameter. A match gives Visible and anything else
 * gives Collapsed. Conversion works one way only.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace IxtaVel
{
    public class MenuConverter : IValueConverter
    {
        /// <summary>
        /// For example, value "204@x" with parameter "OrderBook" becomes "204", then "OrderBook",
        /// then Visible; with parameter "TradeBook" it gives Collapsed. Both value and parameter
        /// must be non-null, since each is read with ToString.
        /// </summary>
        public object Convert(object value, Type TargetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only value is rewritten; parameter is passed by ref but left unchanged, so it must
            // already be a screen name, not a numeric id.
            SetMenuId(ref value, ref parameter);
            // The comparison is ordinal and case-sensitive, so "orderbook" does not match
            // "OrderBook".
            if (value.ToString() == parameter.ToString())
                return Visibility.Visible;
            else
                return Visibility.Collapsed;
        }

        /// <summary>
        /// Replaces objMenuId with the screen name for its id, so after the call it is always a
        /// string.
        /// </summary>
        private void SetMenuId(ref object objMenuId, ref object objParam)
        {
            //TokenID is appended with Menu Id. So we need to take only Menu Id for comparing
            string menuId = objMenuId.ToString();
            // The id is cut at the first "@", so "201@a@b" becomes "201", and a value starting
            // with "@" becomes "" and falls to the default.
            if (menuId.Contains("@"))
                menuId = menuId.Substring(0, menuId.IndexOf("@"));

            // Ids are matched as text, not as numbers, so "0201" or " 201" match no case and map
            // to "MW".
            switch (menuId)
            {
                // "MW" is both this case's result and the default, so a parameter of "MW" is
                // Visible for "201" and for every unlisted id.
                case "201":
                    objMenuId = "MW";
                    break;
                case "202":
                    objMenuId = "IW";
                    break;
                case "203":
                    objMenuId = "TradeBook";
                    break;
                case "204":
                    objMenuId = "OrderBook";
                    break;
                case "205":
                    objMenuId = "NetPosition";
                    break;
                case "206":
                    objMenuId = "StockView";
                    break;
                case "207":
                    objMenuId = "FundsView";
                    break;
                case "208":
                    objMenuId = "LimitsSet";
                    break;
                case "209":
                    objMenuId = "OnlineMsg";
                    break;
                case "210":
                    objMenuId = "MktStatus";
                    break;
                case "211":
                    objMenuId = "SecurityInfo";
                    break;
                case "212":
                    objMenuId = "ContractInfo";
                    break;
                case "213":
                    objMenuId = "MostActive";
                    break;
                case "214":
                    objMenuId = "TopGainersLosers";
                    break;
                case "215":
                    objMenuId = "MktMovement";
                    break;
                case "216":
                    objMenuId = "BrokerMessages";
                    break;
                case "217":
                    objMenuId = "OrderMessages";
                    break;
                case "218":
                    objMenuId = "ExchangeMessages";
                    break;
                // Case order has no effect; "244" sits among the 22x ids but is matched the same
                // way.
                case "244":
                    objMenuId = "CurrencyCalculator";
                    break;
                case "223":
                    objMenuId = "FairValueCalculator";
                    break;       
                case "224":
                    objMenuId = "OptionCalculator";
                    break;
                case "256":
                    objMenuId = "PivotPointCalculator";
                    break;
                case "248":
                    objMenuId = "RetracementCalculator";
                    break;
                case "249":
                    objMenuId = "ExtensionCalculator";
                    break;
                case "229":
                    objMenuId = "Links";
                    break;
                case "222":
                    objMenuId = "Logs";
                    break;                   
                case "237":
                    objMenuId = "AlertsLog";
                    break;                
                case "220":
                    objMenuId = "ConnectionInfo";
                    break;
                case "236":
                    objMenuId = "Alerts";
                    break;
                case "1010":
                    objMenuId = "Buy";
                    break;
                case "1011":
                    objMenuId = "Sell";
                    break;
                case "235":
                    objMenuId = "ConsolidatedNetPosition";
                    break;
                case "226":
                    objMenuId = "SpanMargin";
                    break;
                case "234":
                    objMenuId = "MarginReport";
                    break;
                case "219":
                    objMenuId = "BrokerInfo";
                    break;
                case "221":
                    objMenuId = "TradeHistory";
                    break;
                case "227":
                    objMenuId = "AdvanceChart";
                    break;
                case "228":
                    objMenuId = "IndexDetails";
                    break;
                case "233":
                    objMenuId = "AuctionStatus";
                    break;
                case "238":
                    objMenuId = "BulkOrderEntry";
                    break;
                case "251":
                    objMenuId = "SmartOrderRoutingLogs";
                    break;
                case "252":
                    objMenuId = "WhatIfAnalysis";
                    break;
                case "246":
                    objMenuId = "SmartOrderRouting";
                    break;
                case "225":
                    objMenuId = "PasswordSettings";
                    break;
                case "230":
                    objMenuId = "eHashtakshar";
                    break;
                case "231":
                    objMenuId = "Back-Office";
                    break;
                case "239":
                    objMenuId = "MyMailbox";
                    break;
                case "291":
                    objMenuId = "ChangePassword";
                    break;
                case "241":
                    objMenuId = "Back-Office2";
                    break;
                case "242":
                    objMenuId = "MyInfo";
                    break;
                case "243":
                    objMenuId = "ChangeRequest";
                    break;
                case "240":
                    objMenuId = "MyPreferences";
                    break;
                case "1013":
                    objMenuId = "ToBrokerAccount";
                    break;
                case "1014":
                    objMenuId = "ToClientAccount";
                    break;
                case "1015":
                    objMenuId = "FundAllocation";
                    break;
                case "1005":
                    objMenuId = "FundsReport";
                    break;
                case "1006":
                    objMenuId = "FundAllocationReport";
                    break;
                case "1007":
                    objMenuId = "CollateralBenefitReport";
                    break;
                case "1008":
                    objMenuId = "CreditForSaleReport";
                    break;
                // Ids handled by IxtaVelMenuManager but not listed here, such as "255", "1019" or
                // "Stock Ticker", also map to "MW".
                default:
                    objMenuId = "MW";
                    break;
            }
        }

        /// <summary>
        /// Always returns null, so a two-way binding writes null back to its source.
        /// </summary>
        public object ConvertBack(object value, Type TargetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
