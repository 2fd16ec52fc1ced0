/*
 * Renders one agreement record as a printable sheet, in this order: an optional letterhead block,
 * a draft notice unless marked final, the agreement body through AgreementDocView, the signature
 * block, and an optional footer line. Ink and Letterhead usually come from the two static readers
 * below, which callers await before rendering. ReadInkAsync builds the PNG dictionary, and
 * ReadLetterheadAsync yields null rather than failing when no letterhead can be read. Element is
 * captured on every render, so callers can pass the rendered article on once it exists.
 */
using System.Threading.Tasks;
using EvtaRel.UI.Comms;
using Raldalio.Application.DTOs.Agreements;
using Raldalio.Core.Agreements;
using Raldalio.Client;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Collections.Generic;
using Raldalio.Application.DTOs.Comms;
using System;
using System.Linq;
#nullable enable

namespace EvtaRel.UI.Profile.Agreements
{
    /// The agreement exactly as it reads on paper, with its signatures below it.
    public class AgreementSheet : ComponentBase
    {
        /// <summary>Captured ink in PNG, keyed by signature id.</summary>
        [Parameter] public IReadOnlyDictionary<int, string> Ink { get; set; } = new Dictionary<int, string>();
        /// <summary>
        /// BuildRenderTree dereferences Record with no null check, so the sheet must not render
        /// before it is set.
        /// </summary>
        [Parameter, EditorRequired] public AgreementRecordDto Record { get; set; } = null!;
        /// <summary>The saved logo and footer. Absent, the sheet has no letterhead and no footer line.</summary>
        [Parameter] public CommsPrintLetterheadDto? Letterhead { get; set; }
        /// <summary>Mark the printed copy final. Otherwise the sheet carries a draft notice.</summary>
        [Parameter] public bool Final { get; set; }
        /// <summary>
        /// Set by the reference capture at sequence 3 on each render, and holds its default until
        /// the first render.
        /// </summary>
        public ElementReference Element { get; private set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "article");
            builder.AddAttribute(1, "class", "pexp-sheet agx-sheet");
            builder.AddAttribute(2, "aria-label", "Service agreement for " + Record.ClientName);
            builder.AddElementReferenceCapture(3, element => Element = element);

            // A letterhead that is present but has neither a logo source nor an organisation name
            // adds no head block at all.
            if (Letterhead is { } letterhead)
            {
                var head = letterhead.Head;
                var logo = CommsLetterheadBlock.Source(letterhead);
                if (logo is not null || !string.IsNullOrEmpty(head.OrganisationName))
                {
                    builder.OpenComponent<CommsLetterheadBlock>(4);
                    builder.AddComponentParameter(5, "Head", head);
                    builder.AddComponentParameter(6, "LogoSrc", logo);
                    builder.CloseComponent();
                }
            }

            // The notice reads "Draft: " followed by Record.NowWord and ". Not yet signed and
            // final."
            if (!Final)
            {
                builder.OpenElement(7, "p");
                builder.AddAttribute(8, "class", "agx-draft");
                builder.AddContent(9, "Draft: ");
                builder.AddContent(10, Record.NowWord);
                builder.AddContent(11, ". Not yet signed and final.");
                builder.CloseElement();
            }

            builder.OpenComponent<AgreementDocView>(12);
            builder.AddComponentParameter(13, "Doc", Record.Document);
            builder.CloseComponent();

            // With no signatures the whole section is left out. Otherwise each signature gets a
            // div showing its name, role and captured text, with an image only when Ink holds it.
            if (Record.Signatures.Count > 0)
            {
                builder.OpenElement(14, "section");
                builder.AddAttribute(15, "class", "agx-sigs");
                builder.AddAttribute(16, "aria-label", "Signed");
                foreach (var sig in Record.Signatures)
                {
                    builder.OpenElement(17, "div");
                    builder.AddAttribute(18, "class", "agx-sig");
                    // A missing key or a null value skips the image. The name, role and captured
                    // text still render.
                    if (Ink.TryGetValue(sig.Id, out var png) && png is not null)
                    {
                        builder.OpenElement(19, "img");
                        // Ink values must be bare base64, because the data URI prefix is added
                        // here.
                        builder.AddAttribute(20, "src", "data:image/png;base64," + png);
                        builder.AddAttribute(21, "alt", "Signature of " + sig.Name);
                        builder.CloseElement();
                    }
                    builder.OpenElement(22, "b");
                    builder.AddContent(23, sig.Name);
                    builder.CloseElement();
                    builder.OpenElement(24, "span");
                    builder.AddContent(25, sig.Role);
                    builder.CloseElement();
                    builder.OpenElement(26, "span");
                    builder.AddContent(27, sig.Captured);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // A null letterhead or an empty footer yields no footer paragraph.
            var footer = Letterhead?.Head.Footer;
            if (!string.IsNullOrEmpty(footer))
            {
                builder.OpenElement(28, "p");
                builder.AddAttribute(29, "class", "agx-foot");
                builder.AddContent(30, footer);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>Client, then service, on every page.</summary>
        public static string FooterLeft(AgreementRecordDto record) => record.ClientName + " · " + record.Document.Service;

        /// <summary>One fetch per signature carrying ink, keeping what has already crossed the wire.</summary>
        public static async Task<Dictionary<int, string>> ReadInkAsync(IRaldalioApiClient api, AgreementRecordDto record, IReadOnlyDictionary<int, string>? already = null)
        {
            // Copies the given dictionary so the caller's copy is never changed. Entries already
            // present are kept and not fetched again.
            var ink = already?.ToDictionary(k => k.Key, k => k.Value) ?? new Dictionary<int, string>();
            // Fetches run one after another, each awaited in turn. A signature without HasInk is
            // never fetched, so it has no entry and renders without an image.
            foreach (var sig in record.Signatures.Where(s => s.HasInk && !ink.ContainsKey(s.Id)))
                ink[sig.Id] = await api.GetAgreementSignatureAsync(record.Id, sig.Id);
            return ink;
        }

        /// <summary>
        /// The organisation's letterhead for the sheet head. A shop with none
        /// just gets the undecorated sheet; a lost connection is still raised.
        /// </summary>
        public static async Task<CommsPrintLetterheadDto?> ReadLetterheadAsync(IRaldalioApiClient api)
        {
            // Any ApiException other than ConnectivityException becomes null, so the sheet renders
            // without letterhead or footer. A ConnectivityException, and any other exception type,
            // reaches the caller.
            try { return await api.GetCommsPrintLetterheadAsync(); }
            catch (ApiException e) when (e is not ConnectivityException) { return null; }
        }
    }
}
