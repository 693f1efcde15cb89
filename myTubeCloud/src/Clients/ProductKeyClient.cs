using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace myTube.Cloud.Clients
{
    /// <summary>
    /// A client for TelvimexCloud product keys
    /// </summary>
    public class ProductKeyClient : TelvimexCloudClient
    {
        /// <summary>
        /// Create the client
        /// </summary>
        public ProductKeyClient() : base("ProductKeyService")
        {

        }

        /// <summary>
        /// Requests a brand new key FROM the server. 
        /// 
        /// Using this command, there must be no key, a product name, and Description.Length >= 10
        /// This ensures that an actual request for a key is the one being made
        /// 
        /// </summary>
        /// <param name="keyInfo"></param>
        /// <returns></returns>
        public Task<ProductKey> RequestKey(ProductKey keyInfo)
        {

            // Any non-null Key, even an empty string, rejects the request, so a request never
            // carries a key of its own.
            if (keyInfo.Key != null)
            {
                throw new InvalidOperationException("Cannot submit a request for a product key");
            }

            // Null, empty or whitespace-only product names are rejected before any network call.
            if (string.IsNullOrWhiteSpace(keyInfo.Product))
            {
                throw new InvalidOperationException("This request does not have a product name");
            }

            // Description must be at least 10 characters; a null Description throws
            // NullReferenceException here instead of the InvalidOperationException used above.
            if (keyInfo.Description.Length < 10)
            {
                throw new InvalidOperationException("The product key description is too short");
            }

            // Only reached after all three checks pass, so every request sent has no key, a
            // product name and a description of 10 or more characters.
            return Invoke<ProductKey>("RequestForKey", HttpMethod.Post, keyInfo);
        }

        /// <summary>
        /// Queries for a key, must give the user ID too
        /// </summary>
        /// <param name="keyId">The key</param>
        /// <param name="userId">The user</param>
        /// <returns></returns>
        public Task<ProductKey> GetProductKey(string keyId, string userId)
        {
            // Both IDs are required by the server; this call omits the trailing true flag that
            // most calls pass.
            return Invoke<ProductKey>("GetProductKey", HttpMethod.Get, new Dictionary<string, string>
            {
                { "keyId", keyId },
                { "userId", userId }
            });
        }

        /// <summary>
        /// Gets a page of unactivated product keys from the server
        /// </summary>
        /// <param name="page">Page index to start at</param>
        /// <param name="howMany">How many keys to return in a page</param>
        /// <returns></returns>
        public Task<ProductKey[]> GetUnactivatedKeys(int page, int howMany)
        {
            // Page and size go as separate values; with page 2 and howMany 20 a page-start reading
            // gives keys 40 to 59, so pair this with CountActivatedOrUnactivated to find the last
            // page.
            return Invoke<ProductKey[]>("GetUnactivatedKeys", HttpMethod.Get, new Dictionary<string, string>
            {
                { "page", page.ToString() },
                { "howMany", howMany.ToString() }
            }, true);
        }

        /// <summary>
        /// Activates product keys based on their IDs
        /// 
        /// All IDs provided MUST BE VALID
        /// </summary>
        /// <param name="keyIds">IDs of the product key(s) to activate, must be valid product key IDs</param>
        /// <returns></returns>
        public Task<ProductKey[]> ActivateKeys(string[] keyIds)
        {
            // The ID array is the POST body; the returned keys show their state after activation.
            return Invoke<ProductKey[]>("ActivateKeys", HttpMethod.Post, keyIds, null, true);
        }

        /// <summary>
        /// Rejects the given product keys.
        /// 
        /// All IDs provided MUST BE VALID
        /// </summary>
        /// <param name="keyIds"></param>
        /// <returns></returns>
        public Task<ProductKey[]> RejectKeys(string[] keyIds)
        {
            // Same form as ActivateKeys: the array is the body and the changed keys come back.
            return Invoke<ProductKey[]>("RejectKeys", HttpMethod.Post, keyIds, null, true);
        }

        /// <summary>
        /// Gets the key acceptance SETTING, if it will allow anyone to request
        /// product keys.
        /// </summary>
        /// <returns></returns>
        public Task<bool> IsAcceptingProductKeyRequests()
        {
            // Sends no parameters; it reads a server setting and does not change it.
            return Invoke<bool>("IsAcceptingProductKeys", HttpMethod.Get);
        }
        
        /// <summary>
        /// Queries the server to see if the given product key matches exactly to an
        /// available, non activated, product key. Returns the product key if it
        /// matches exactly and activates it on the server.
        /// </summary>
        /// <param name="productKey"></param>
        /// <param name="product"></param>
        /// <returns></returns>
        public Task<ProductKey> ActivateProduct(string productKey, string product)
        {
            // The key must match exactly; on a match the server also activates it, so calling this
            // twice with the same key does not give the same result.
            return Invoke<ProductKey>("ActivateProduct", HttpMethod.Post, new Dictionary<string, string>
            {
                { "productKey", productKey },
                { "product", product }
            }, true);
        }
        
        /// <summary>
        /// Gets the count of the amount of activate/unactivated product keys for use
        /// in queries that page results, so we have some idea on size.
        /// </summary>
        /// <param name="activated">True = count of activated keys, false = count of unactivated keys</param>
        /// <returns></returns>
        public Task<int> CountActivatedOrUnactivated(bool activated)
        {
            // bool.ToString() sends "True" or "False" with a capital first letter.
            return Invoke<int>("CountActivatedOrUnactivatedKeys", HttpMethod.Get, new Dictionary<string, string>
            {
                { "activated", activated.ToString() }
            }, true);
        }
    }
}
