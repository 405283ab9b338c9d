/*
 * Maps the site root to the Index component and injects the JavaScript interop runtime and
 * MSTeamsService into it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using EvtaZa.Data;
using EvtaZa.Data.FormModels;
using EvtaZa.Services;
using System;

namespace EvtaZa.Pages
{
    [Route("/")]
    public partial class Index : ComponentBase
    {
        [Inject] private Microsoft.JSInterop.IJSRuntime js { get; set; }
        [Inject] private MSTeamsService msTeamsService { get; set; }
    }
}
