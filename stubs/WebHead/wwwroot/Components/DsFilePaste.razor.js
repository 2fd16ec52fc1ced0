// Part of the web head stand-in (stubs/WebHead): the new-mail drawer's ./Components/DsFilePaste.razor.js, the UI's own.
export * from "../_content/EvtaRel.UI/file-paste.js";
