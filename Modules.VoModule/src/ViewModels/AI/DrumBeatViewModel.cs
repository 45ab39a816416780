/*
 * Queues images with a client id and age and posts them one at a time as JSON to a configured HTTP
 * endpoint, writing the returned text back onto each image. SendDrumBeatImage marks an image
 * Pending, enqueues it under a lock, then starts the pump SendToDrumBeatTask. The pump takes one
 * job only when nothing is in flight, sets the image to Sending, awaits SendAIData, marks it
 * Completed and calls itself for the next job. The queue and the m_isSending flag are the shared
 * state, and the queue lock guards the check-and-set between them. SendAIData builds the request
 * with a base64 image, bearer auth and an optional extra header, and falls back to a default
 * message when no usable reply text arrives.
 */
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Modules.VoModule.ViewModels.AI;

public class DrumBeatViewModel : PropertyChangeHelper
{
    #region Member Fields ================================================================================

    /// <summary>
    /// Both settings properties read through this on every access, so each send uses whatever
    /// Settings holds at that moment.
    /// </summary>
    private readonly VoModuleViewModel m_voModuleViewModel;
    /// <summary>
    /// FIFO of waiting jobs; it is also the lock object that guards the emptiness check, the
    /// dequeue and the setting of m_isSending.
    /// </summary>
    private readonly Queue<AIImageModel> m_aiImageQueue = new();

    /// <summary>
    /// Set under the lock when a job is taken, so concurrent pump calls cannot both dequeue; the
    /// pump returns early while it is true.
    /// </summary>
    private bool m_isSending;

    #endregion Member Fields

    #region Constructors

    public DrumBeatViewModel(VoModuleViewModel voModuleViewModel)
    {
        m_voModuleViewModel = voModuleViewModel;
    }

    /// <summary>
    /// Json object containing DrumBeat settings
    /// </summary>
    public Common.Config.TestSettings.Vo.DrumBeatSettings DrumBeatSettings
    {
        // Null-conditional, so this yields null when VoSettings is null.
        get => VoSettings?.DrumBeatSettings;
    }

    /// <summary>
    /// Json object containing VO settings
    /// </summary>
    public Common.Config.TestSettings.Vo.VoSettings VoSettings
    {
        get => m_voModuleViewModel.Settings;
    }

    #endregion Constructors

    #region Public Methods

    /// <summary>
    /// Queues a VoImageViewModel to be processed by DrumBeat.ai
    /// </summary>
    /// <param name="image"></param>
    /// <param name="clientId"></param>
    /// <param name="age"></param>
    public void SendDrumBeatImage(VoImageViewModel image, string clientId, string age)
    {
        var aiImage = new AIImageModel(image, clientId, age);

        lock (m_aiImageQueue)
        {
            // Status is set before the enqueue so the image already shows Pending before the pump
            // can dequeue it and switch it to Sending.
            aiImage.ImageVM.AIDataStatus = Common.Interfaces.Enums.AIDataStatus.Pending;
            m_aiImageQueue.Enqueue(aiImage);
        }

        // Safe to call on every enqueue: if a send is running, this returns at once and the
        // running chain reaches this job after the ones ahead of it.
        SendToDrumBeatTask();
    }

    #endregion Public Methods

    #region Private Methods

    private static string ImageToBase64(byte[] imageArray)
        => Convert.ToBase64String(imageArray);

    /// <summary>
    /// Attempts to parse JSON
    /// </summary>
    /// <param name="json"></param>
    /// <param name="jObject"></param>
    /// <returns></returns>
    private static bool TryParseJSON(string json, out Newtonsoft.Json.Linq.JObject jObject)
    {
        // JObject.Parse throws on malformed text and on JSON whose root is not an object, such as
        // an array; both cases end up here as false.
        try
        {
            jObject = Newtonsoft.Json.Linq.JObject.Parse(json);
            return true;
        }
        catch
        {
            jObject = null;
            return false;
        }
    }

    /// <summary>
    /// Sends an AIImage to DrumBeat.ai
    /// </summary>
    /// <param name="imageModel"></param>
    /// <returns></returns>
    private async Task SendAIData(AIImageModel imageModel)
    {
        Debug.WriteLine("Sending to DrumBeat: " + imageModel.ImageVM.Earside);

        var base64 = ImageToBase64(imageModel.ImageVM.DataImage.Image);
        var earside = imageModel.ImageVM.Earside;
        // Defaults to empty so the field serializes as "" rather than null; the anonymous object
        // below emits its properties in declaration order: id, earside, description, Age, image.
        var description = imageModel.ImageVM.DataImage.Description ?? string.Empty;
        var age = imageModel.Age;

        //mise en place l'ordre du json
        var requestBody = JsonConvert.SerializeObject(new { id = imageModel.ClientId, earside, description, Age = age, image = base64 });

        // A new client is created per request and disposed when the method ends.
        using var client = new HttpClient();

        //NOTE: This is normally used for debugging only when we want to use a self-signed certificate, but currently used for a Swagger REST API call
        if (DrumBeatSettings.SelfSignedCertificate && Debugger.IsAttached)
            System.Net.ServicePointManager.ServerCertificateValidationCallback += (sender, cert, chain, sslPolicyErrors) =>
                sslPolicyErrors == System.Net.Security.SslPolicyErrors.None
                || sslPolicyErrors == System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors;

        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", DrumBeatSettings.APIKey);

        // The extra header is added only when both the key and the value are non-blank.
        if (!string.IsNullOrWhiteSpace(DrumBeatSettings.RequestHeader_Key) && !string.IsNullOrWhiteSpace(DrumBeatSettings.RequestHeader_Value))
            client.DefaultRequestHeaders.Add(DrumBeatSettings.RequestHeader_Key, DrumBeatSettings.RequestHeader_Value);

        var content = new StringContent(requestBody, Encoding.UTF8, "application/json");

        // This default stays if the status is not a success, the body is not a JSON object, the
        // property is missing or of another type, the text is blank, or the request throws.
        var aiResponse = "Issue processing DrumBeat.ai response";   //set to default

        // Only HttpRequestException and OperationCanceledException (which covers HttpClient
        // timeouts) are swallowed; other exceptions propagate to the pump's catch.
        try
        {
            var response = await client.PostAsync(DrumBeatSettings.URL, content);

            if (response.IsSuccessStatusCode)
            {
                var responseBody = await response.Content.ReadAsStringAsync();

                var responseText = "";

                // Example: {"DrumBeat.ai":["a","b"]} gives "a\r\nb", and {"DrumBeat.ai":"x"} gives
                // "x"; numbers or nested objects leave responseText empty.
                if (TryParseJSON(responseBody, out var jsonObject)
                    && jsonObject.TryGetValue("DrumBeat.ai", out var jToken))
                {
                    switch (jToken.Type)
                    {
                        case Newtonsoft.Json.Linq.JTokenType.Array:
                            {
                                var textArray = jToken.ToObject<string[]>();
                                responseText = string.Join("\r\n", textArray);
                                break;
                            }
                        case Newtonsoft.Json.Linq.JTokenType.String:
                            {
                                responseText = jToken.ToObject<string>();
                                break;
                            }
                    }
                }

                if (!string.IsNullOrWhiteSpace(responseText))
                    aiResponse = responseText;
            }
            else
            {
                // The error body is read and discarded.
                _ = await response.Content.ReadAsStringAsync();
            }
        }
        catch (Exception ex) when (ex is HttpRequestException || ex is OperationCanceledException)
        {
            //no logging for this
        }

        Debug.WriteLine("Response form DrumBeat: " + imageModel.ImageVM.Earside);

        // Reached after any handled outcome, so the image gets either the reply text or the
        // default message.
        imageModel.ImageVM.DataImage.AIResponse = aiResponse;
    }

    /// <summary>
    /// Sends a queued AI Job to DrumBeat.ai server
    /// </summary>
    private async void SendToDrumBeatTask()
    {
        try
        {
            AIImageModel aiImage;

            lock (m_aiImageQueue)
            {
                // An empty queue or a send already in flight ends this call; the running send
                // recurses after it finishes.
                if (!m_aiImageQueue.Any() || m_isSending)
                    return;

                aiImage = m_aiImageQueue.Dequeue();
                // Stamps the moment the job left the queue.
                aiImage.Now = DateTime.Now;
                m_isSending = true;
            }

            if (aiImage != null)
            {
                // Clears the earlier reply so old text is not shown while the new request is
                // pending.
                aiImage.ImageVM.DataImage.AIResponse = null;
                aiImage.ImageVM.AIDataStatus = Common.Interfaces.Enums.AIDataStatus.Sending;
                await SendAIData(aiImage);
                // Cleared before the recursive call so that call is allowed to dequeue the next
                // job.
                m_isSending = false;
                aiImage.IsDone = true;
                aiImage.ImageVM.AIDataStatus = Common.Interfaces.Enums.AIDataStatus.Completed;

                SendToDrumBeatTask();
            }
        }
        catch (Exception)
        {
            // The flag is reset so a later SendDrumBeatImage can restart the pump; this image's
            // status is left as it was.
            m_isSending = false;
        }
    }

    #endregion Private Methods

    #region Inner Classes ==============================================================================

    /// <summary>
    /// One queued job: the image plus the client id and age sent with it; the pump sets IsDone and
    /// Now.
    /// </summary>
    internal class AIImageModel
    {
        #region Constructors

        public AIImageModel(VoImageViewModel imageVM, string clientId, string age)
        {
            ImageVM = imageVM;
            ClientId = clientId;
            Age = age;
        }

        #endregion Constructors

        #region Public Properties

        public string Age { get; internal set; }
        public string ClientId { get; internal set; }
        public VoImageViewModel ImageVM { get; set; }
        public bool IsDone { get; internal set; }
        public DateTime Now { get; internal set; }

        #endregion Public Properties
    }

    #endregion Inner Classes
}
