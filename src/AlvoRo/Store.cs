/*
 * Loads store products from config rows into a list and tracks, in static fields, the highest USD
 * price per unit seen for Case and Dna products. ParseLine reads fixed columns. Rows whose in-app
 * id passes isPresented get priceType None and price 0, and their in-game price columns are not
 * read. GetProducts logs an error when the list is missing or empty. Lookup by in-app id returns
 * the first match or a new default value. Clear must run before ParseLine.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlvoRo {
    public class Store : Singleton<Store>, IConfigParser {
        public String TableKey { get; set; }

        /// <summary>
        /// -1 means no product of that kind has been parsed yet. Clear does not reset these static
        /// fields, so they keep their values across reloads.
        /// </summary>
        public static float maximalChestPrice = -1;
        public static float maximalDnaPrice = -1;
        private List<ProductDescription> products;

        public void Clear() {
            products = new List<ProductDescription>();
        }
        public Store() {
            InitTableKey("store");
            UnityEngine.Debug.Log("<color=cyan>STORE</color>");
        } 
        
        public static ProductDescription CreateProductInfo(int id, String key, String inapp, ProductTypes productType, int productCount,
        ProductTypes priceType, int priceCount, int USD) {
            return new ProductDescription {
                id = id,
                key = key,
                inapp = inapp,
                productType = productType,
                productCount = productCount,
                priceType = priceType ,
                priceCount = priceCount,
                USD = USD
            };
        }

        public List<ProductDescription> GetProducts() {
            if (products == null || products.Count == 0) {
                UnityEngine.Debug.LogError("NO PRODUCTS LOADED FROM CONFIG");
            }
            return products;
        }
        #region Load

        public void InitTableKey(String key) {
            TableKey = key;

            //id|key|idfs|gps|type|count|priceType|priceCount|usd|icon|comment

        }
        public void ParseLine(String[] parsed, String currentHeader) {
            // Columns follow the layout noted in InitTableKey: 0 id, 1 key, 2 in-app id, 4 product
            // type, 5 count, 6 and 7 in-game price, 8 USD.
            int id = Convert.ToInt32(parsed[0]);
            String key = parsed[1];
            String inapp = string.Empty;
            inapp = parsed[2];
            bool ispresented = isPresented(inapp);
            ProductTypes productType = (ProductTypes)Enum.Parse(typeof(ProductTypes), parsed[4]);
            int productCount = Convert.ToInt32(parsed[5]);
            ProductTypes priceType = ProductTypes.None;
            int priceCount = 0;

            if (!ispresented) {
                priceType = (ProductTypes)Enum.Parse(typeof(ProductTypes), parsed[6]);
                priceCount = Convert.ToInt32(parsed[7]);
            }

            int USD = Convert.ToInt32(parsed[8]);

            ProductDescription productInfo = CreateProductInfo(id, key, inapp, productType, productCount, priceType, priceCount, USD);
            products.Add(productInfo);

            // Float division: USD 5 for 10 units gives 0.5. A count of 0 gives infinity, or NaN
            // when USD is also 0, and does not throw.
            var pricePerUnit = (float)USD / productCount;

            if (productType == ProductTypes.Case)
            {
                // The first value always replaces the -1; after that, only a higher price per unit
                // replaces the stored one.
                if (maximalChestPrice == -1 || maximalChestPrice < pricePerUnit)
                {
                    maximalChestPrice = pricePerUnit;
                }

            }
            if (productType == ProductTypes.Dna)
            {
                if (maximalDnaPrice == -1 || maximalDnaPrice < pricePerUnit)
                {
                    maximalDnaPrice = pricePerUnit;
                }

            }
        }
        public static bool isPresented(string data)
        {
            // Empty and "n/a" ids return false. A null id passes these checks and throws at
            // Contains.
            if (data == string.Empty || data == string.Empty || data == "n/a") return false;
            if (!data.Contains("talrinix")) return false;
            return true;
        }


        public ProductDescription GetProductDescriptionByInapp(string inapp)
        {
            foreach (ProductDescription product in products)
            {
                if (inapp == product.inapp)
                {
                    return product;
                }
            }

            return new ProductDescription();

        }
        #endregion
    }
}
