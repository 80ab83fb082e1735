/*
 * Sends DynamoDB GetItem and PutItem calls as HTTPS POSTs signed with Signature Version 4. Callers
 * get the single persistent DynamoDBHTTP component through Instance and call SendWWWRequest, which
 * starts the Send coroutine. Send builds the canonical request and the string to sign, derives the
 * signing key from the secret by chained HMACs, adds the Authorization header, and passes the
 * finished WWW to the callback. The host and region appear in both the URL and the signed scope,
 * so they must agree.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Requests to DynamoDB's JSON API, signed with AWS Signature Version 4.
/// </summary>
public class DDBHelper
{
    public enum DBOperation { GET, PUT }

    private const string host = "dynamodb.us-east-1.amazonaws.com";
    private const string region = "us-east-1";
    private const string accessKeyId = "YOUR_AWS_ACCESS_KEY_ID";
    private const string secretAccessKey = "YOUR_AWS_SECRET_ACCESS_KEY";

    public class DynamoDBHTTP : MonoBehaviour
    {
        private static DynamoDBHTTP dynamoDBHTTP;

        public static DynamoDBHTTP Instance()
        {
            // A Unity object reads as null once destroyed, so a lost component is recreated;
            // DontDestroyOnLoad keeps it across scene loads.
            if (dynamoDBHTTP == null)
            {
                GameObject go = new GameObject("DynamoDBHTTP");
                DontDestroyOnLoad(go);
                dynamoDBHTTP = go.AddComponent<DynamoDBHTTP>();
            }
            return dynamoDBHTTP;
        }

        /// <summary>
        /// GET reads an item (GetItem), PUT writes one (PutItem); the body is the operation's JSON.
        /// The callback gets the finished request.
        /// </summary>
        public void SendWWWRequest(DBOperation operation, string body, Action<WWW> callback)
        {
            // Every operation other than PUT becomes GetItem.
            StartCoroutine(Send(operation == DBOperation.PUT ? "PutItem" : "GetItem", body, callback));
        }

        private IEnumerator Send(string action, string body, Action<WWW> callback)
        {
            byte[] payload = Encoding.UTF8.GetBytes(body);
            // One timestamp feeds both the header date and the scope date, so the two cannot
            // straddle midnight and disagree.
            DateTime now = DateTime.UtcNow;
            string amzDate = now.ToString("yyyyMMdd'T'HHmmss'Z'");
            string date = now.ToString("yyyyMMdd");
            string target = "DynamoDB_20120810." + action;
            // These must be lowercase, sorted, and exactly the headers listed in the canonical
            // request.
            const string signedHeaders = "content-type;host;x-amz-date;x-amz-target";

            // Method, path, empty query, headers, blank line, signed header list, body hash; any
            // header changed here but not in the dictionary below breaks the signature.
            string canonicalRequest = "POST\n/\n\ncontent-type:application/x-amz-json-1.0\nhost:" + host + "\nx-amz-date:" + amzDate
                + "\nx-amz-target:" + target + "\n\n" + signedHeaders + "\n" + Hex(SHA256.HashData(payload));
            string scope = date + "/" + region + "/dynamodb/aws4_request";
            string stringToSign = "AWS4-HMAC-SHA256\n" + amzDate + "\n" + scope + "\n" + Hex(SHA256.HashData(Encoding.UTF8.GetBytes(canonicalRequest)));
            byte[] key = Encoding.UTF8.GetBytes("AWS4" + secretAccessKey);
            // Each HMAC keys the next: date, then region, then service, then the terminator.
            foreach (string part in new string[] { date, region, "dynamodb", "aws4_request" })
                key = Hmac(key, part);

            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers["Content-Type"] = "application/x-amz-json-1.0";
            headers["X-Amz-Date"] = amzDate;
            headers["X-Amz-Target"] = target;
            headers["Authorization"] = "AWS4-HMAC-SHA256 Credential=" + accessKeyId + "/" + scope + ", SignedHeaders=" + signedHeaders
                + ", Signature=" + Hex(Hmac(key, stringToSign));

            // The WWW is disposed right after the callback returns, so the callback must read
            // everything it needs at once.
            using (WWW www = new WWW("https://" + host + "/", payload, headers))
            {
                yield return www;
                callback(www);
            }
        }

        private static byte[] Hmac(byte[] key, string data)
        {
            return HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(data));
        }

        private static string Hex(byte[] bytes)
        {
            // Signature Version 4 expects lowercase hex.
            return Convert.ToHexString(bytes).ToLowerInvariant();
        }
    }
}
