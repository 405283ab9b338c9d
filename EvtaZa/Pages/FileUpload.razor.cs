/*
 * Lets the user pick up to ten files and uploads them through MSTeamsService into the folder given
 * by FolderPath, using the GraphServiceClient passed in by the parent. OnInputFileChange stores
 * the selection and OnSubmit walks through it, so a submit needs a selection made first. Once
 * every upload succeeds, ReloadFiles tells the parent to refresh. Any failure is shown as a Radzen
 * error notification and recorded in events.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Graph;
using EvtaZa.Data.GeneratedModels;
using Radzen;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace EvtaZa.Pages
{
    [Route("/fileupload")]
    public partial class FileUpload : ComponentBase
    {
        private string Message = "No file(s) selected";
        private IReadOnlyList<IBrowserFile> selectedFiles;
        private Dictionary<DateTime, string> events = new Dictionary<DateTime, string>();

        [Inject]
        private NotificationService notificationService { get; set; }

        [Parameter]
        public string FolderPath { get; set; }

        [Parameter]
        public GraphServiceClient GraphService { get; set; }

        [Parameter]
        public EventCallback ReloadFiles { get; set; }

        [Inject]
        private Services.MSTeamsService msTeamsService { get; set; }

        private async Task OnInputFileChange(InputFileChangeEventArgs e)
        {
            try
            {
                // GetMultipleFiles throws if more than 10 files are picked; that is shown as a
                // notification, and the earlier selection stays in place.
                selectedFiles = e.GetMultipleFiles(10);
                Message = string.Format("{0} file(s) selected", selectedFiles.Count);
                this.StateHasChanged();
            }
            catch (Exception ex)
            {
                await ShowNotification(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Oops!", Detail = ex.Message, Duration = 5000 });
            }
        }

        /// <summary>
        /// Runs as async void, so callers can't await it. The try block turns every failure into a
        /// notification, including a submit before any selection, when selectedFiles is still null.
        /// Files uploaded before a failing one stay uploaded.
        /// </summary>
        private async void OnSubmit()
        {
            try
            {
                foreach (var file in selectedFiles)
                {
                    // Passing file.Size as the limit lets OpenReadStream read the whole file
                    // instead of stopping at its default size cap.
                    using var uploadStream = file.OpenReadStream(file.Size);
                    string path = FolderPath + "/" + GetUploadFileName(file.Name);
                    await this.msTeamsService.UploadFile(this.GraphService, uploadStream, path);
                    uploadStream.Close();
                }

                Message = string.Format("{0} file(s) uploaded on server", selectedFiles.Count);

                this.StateHasChanged();

                await ReloadFiles.InvokeAsync();
            }
            catch (Exception ex)
            {
                await ShowNotification(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Oops!", Detail = ex.Message, Duration = 5000 });
            }
        }

        /// <summary>
        /// Keeps only the text after the last '/' or '\'; for example, docs\a.pdf gives a.pdf. A
        /// name with no separator gets index -1 + 1 = 0 and is kept whole. Null, blank, "." and
        /// ".." throw, which stops the upload loop at that file.
        /// </summary>
        private static string GetUploadFileName(string name)
        {
            var fileName = name?.Substring(name.LastIndexOfAny(new[] { '/', '\\' }) + 1);
            if (string.IsNullOrWhiteSpace(fileName) || fileName == "." || fileName == "..")
            {
                throw new ArgumentException("Invalid file name.");
            }
            return fileName;
        }

        async Task ShowNotification(NotificationMessage message)
        {
            notificationService.Notify(message);

            // Events are keyed by timestamp, so two notifications at the same DateTime.Now share
            // one entry.
            events[DateTime.Now] = $"{message.Severity} notification";

            // InvokeAsync runs the re-render on the component's dispatcher, because this method
            // can be reached from a continuation after an await.
            await InvokeAsync(() =>
            {
                StateHasChanged();
            });
        }
    }

}
