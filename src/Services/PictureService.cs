/*
 * Fetches a picture over HTTP from a fixed address with an injected HttpClient and returns the
 * response body as a stream. The caller owns and must dispose the stream.
 */
using Discord;
using Discord.Commands;
using Discord.Rest;
using Discord.WebSocket;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using AngleSharp.Attributes;

namespace AllaVia.Services
{
    public class PictureService
    {
        private readonly HttpClient _http;

        public PictureService(HttpClient http)
        {
            _http = http;
        }

        public async Task<Stream> GetCatPictureAsync()
        {
            var response = await _http.GetAsync("https://cataas.com/cat");
            return await response.Content.ReadAsStreamAsync();
        }
    }
}
