/*
 * Shows a modal that lets the user pick a document and send it for signing for one dispute award.
 * BuildRenderTree writes the markup by hand, and only while ShowDialog is true; Show and Close
 * flip that flag and re-render. On send, SendForSigniture lists the award's case folder through
 * MSTeamsService and downloads the chosen item with the GraphService parameter. It then saves the
 * item to its own temporary folder, posts the file's path and the commissioner's email to a
 * configured signing endpoint, and records the outcome through DisputeAwardService. Last, it
 * deletes the temporary copy and tells the parent through RefreshData.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Graph;
using JallaNo.Data;
using JallaNo.Data.FormModels;
using JallaNo.Data.GeneratedModels;
using JallaNo.Data.Services;
using JallaNo.Services;
using Radzen.Blazor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;

namespace JallaNo.Pages.Dialogs
{
    public class SelectDocumentForSigning : ComponentBase
    {
        [Parameter]
        public bool ShowDialog { get; set; }
        /// <summary>
        /// Bound to the dropdown. It starts at 0 and takes the Id of the picked docList entry, or
        /// null when cleared. SendForSigniture uses it as a position in the folder listing, and
        /// Convert.ToInt32 turns null into 0.
        /// </summary>
        private int? DocumentId = 0;
        [Parameter]
        public DisputeAward disputeAward { get; set; }
        [Parameter]
        public EventCallback<bool> RefreshData { get; set; }
        [Inject]
        MessageService _messageService { get; set; }
        [Inject]
        MSTeamsService msTeamsService { get; set; }
        [Inject]
        NavigationManager NavigationManager { get; set; }
        [Inject]
        DisputeAwardService _disputeAwardService { get; set; }
        [Inject]
        Microsoft.Extensions.Configuration.IConfiguration Configuration { get; set; }
        [Parameter]
        public Microsoft.Graph.GraphServiceClient GraphService { get; set; }


        /// <summary>
        /// Folder listing fetched at send time. The picked item is looked up in it by position, not
        /// by Id.
        /// </summary>
        private DriveItem[] driveItems;

        [Parameter]
        public List<SelectDocumentForSigningFormModel> docList { get; set; }

        /// <summary>
        /// The sequence numbers are fixed literals so the renderer can match frames between
        /// renders. Keep each one constant and unique when editing the markup.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing is rendered while hidden. DocumentId is a field, so it keeps the last choice
            // across openings.
            if (!ShowDialog)
            {
                return;
            }

            // The show and d-block classes display the modal directly, without script to open it.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal fade show d-block");
            builder.AddAttribute(2, "id", "ViewDocumentDialog");
            builder.AddAttribute(3, "tabindex", "-1");
            builder.AddAttribute(4, "role", "dialog");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "modal-dialog modal-l");
            builder.AddAttribute(7, "role", "document");

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "modal-content");

            // header
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "modal-header");
            builder.OpenElement(12, "h5");
            builder.AddAttribute(13, "class", "modal-title m-0 d-flex align-items-center");
            builder.AddAttribute(14, "id", "titleLabel");
            builder.OpenComponent<RadzenIcon>(15);
            builder.AddAttribute(16, "Icon", "view_timeline");
            builder.CloseComponent();
            builder.AddContent(17, " Select Document to Send for Signing");
            builder.CloseElement();
            builder.OpenElement(18, "button");
            builder.AddAttribute(19, "type", "button");
            builder.AddAttribute(20, "class", "close");
            builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddAttribute(22, "data-dismiss", "modal");
            builder.AddAttribute(23, "aria-label", "Close");
            builder.AddMarkupContent(24, "<span aria-hidden=\"true\">×</span>");
            builder.CloseElement();
            builder.CloseElement();

            // body
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "modal-body");
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "form-group");
            builder.AddMarkupContent(29, "<label for=\"NoteTitle\">Please select Document: </label>\r\n");
            // Each docList entry shows its Name and yields its Id. ValueChanged stores the choice
            // in DocumentId, and ValueExpression ties the binding to that field.
            builder.OpenComponent<RadzenDropDown<int?>>(30);
            builder.AddAttribute(31, "Class", "w-100");
            builder.AddAttribute(32, "Data", docList);
            builder.AddAttribute(33, "TextProperty", "Name");
            builder.AddAttribute(34, "ValueProperty", "Id");
            builder.AddAttribute(35, "Value", DocumentId);
            builder.AddAttribute(36, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => { DocumentId = value; }));
            builder.AddAttribute(37, "ValueExpression", (Expression<Func<int?>>)(() => DocumentId));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(38, "button");
            builder.AddAttribute(39, "type", "submit");
            // The lambda reads the disputeAward parameter when clicked, so it sends the award
            // current at click time.
            builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SendForSigniture(disputeAward)));
            builder.AddAttribute(41, "class", "btn btn-primary");
            builder.AddContent(42, "Send for Signing");
            builder.CloseElement();
            builder.AddMarkupContent(43, "  \r\n");
            builder.OpenElement(44, "a");
            builder.AddAttribute(45, "class", "btn btn-outline-primary");
            builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddContent(47, "Close");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        public void Show()
        {
            ShowDialog = true;
            StateHasChanged();
        }

        public void Close()
        {
            ShowDialog = false;
            StateHasChanged();
        }

        /// <summary>
        /// The click handler. Its task is awaited by the click's callback, so an exception here
        /// reaches the renderer.
        /// </summary>
        private async Task SendForSigniture(DisputeAward disputeAward)
        {
            // The folder is the fixed root followed by the case number, e.g. case number 123 gives
            // "Dispute Awards System/123". GetFiles returns an empty array on error, and the
            // indexing below then throws.
            driveItems = await msTeamsService.GetFolderFiles(this.GraphService, "Dispute Awards System/" + disputeAward.DispACmscaseNum);

            using Stream stream = await GraphService
           .Drives[driveItems[Convert.ToInt32(DocumentId)].ParentReference.DriveId]
           .Items[driveItems[Convert.ToInt32(DocumentId)].Id]
           .Content
           .Request()
           .GetAsync();
            // The dialog is hidden before the file is saved and sent. The rest of the method still
            // runs, and the parent learns the outcome only through RefreshData.
            Close();

            using MemoryStream memoryStream = new MemoryStream();

            // Takes the full path of "UploadFiles" and removes that segment to get the working
            // directory.
            string projectPath = Path.GetFullPath(@"UploadFiles").Replace(Path.DirectorySeparatorChar + "UploadFiles", "");
            // The local file keeps the drive item's name, in a folder of its own for this send, so
            // sends at the same time neither overwrite nor delete each other's file.
            string path = Path.Combine(projectPath, Configuration.GetSection("TemporaryUploadsFolder").Value, Guid.NewGuid().ToString("N"), driveItems[Convert.ToInt32(DocumentId)].Name);
            // Creates the per-send folder, and the configured folder above it if absent, before
            // writing. For example, working directory /app gives /app/<TemporaryUploadsFolder>/<32
            // hex digits>/<item name>.
            System.IO.Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The whole download is buffered in memory before anything is written to disk.
            await stream.CopyToAsync(memoryStream);
            // FileMode.Create would overwrite a same-named file, but the fresh folder holds none.
            using (var fileStream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                memoryStream.WriteTo(fileStream);
            }


            //upload the file for signing.
            var emailstoSendto = new List<string>
            {
                disputeAward.DispACommissionerEmail
            };


            // True only for a 2xx reply from the signing endpoint. It decides both status updates
            // below.
            bool sent;
            using (var client = new HttpClient())
            {
                // The relative "SendSignFlowDocument" resolves against this base, so the
                // configured base must end with a slash to keep its last path segment.
                client.BaseAddress = new Uri(Configuration.GetSection("BaseSigniflowEndPoint").Value); 
                
                // The form carries the local path of the saved file, not its bytes. The recipients
                // go as one comma-separated string, which here is just the commissioner's email.
                var values = new[]
                {
                        new KeyValuePair<string, string>("docname", path),
                        new KeyValuePair<string, string>("emails",string.Join(",",emailstoSendto)),
                    };               
                var content = new FormUrlEncodedContent(values);
                var response = await client.PostAsync("SendSignFlowDocument", content);
                sent = response.IsSuccessStatusCode;

                    // The response body is read; only on success is it the document's reference.
                    var result = await response.Content.ReadAsStringAsync();
                    // The reply is written to the console whether or not the send succeeded.
                    System.Console.WriteLine(result);
                //UpdateSignFlowStatus
                if (sent) await _disputeAwardService.UpdateSignFlowStatus(disputeAward,result, "Pending");
            }

                //UpdateDisputeAwardStatus: InProcess, or SigniFlowError when the document was refused
                await _disputeAwardService.UpdateDisputeAwardStatus(disputeAward.DispAId, (int)(sent ? DisputeAwardService.DisputeAwardStatus.InProcess : DisputeAwardService.DisputeAwardStatus.SigniFlowError));

                    //Empty this send's folder in the temporary uploads folder
                    DirectoryInfo directory = new System.IO.DirectoryInfo(Path.GetDirectoryName(path));

                // Deletes the file saved here, then its folder.
                foreach (FileInfo file in directory.GetFiles()) file.Delete();
                // Directory.Delete without recursion needs an empty folder, which the loop above
                // ensures for its files.
                directory.Delete();

                // Tells the parent to reload, passing true.
                await RefreshData.InvokeAsync(true);

                // Re-renders after the parent is notified, so the hidden state is shown.
                StateHasChanged();
        }
    }
}
