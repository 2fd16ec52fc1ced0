// The script the new-mail drawer imports as ./Components/DsFilePaste.razor.js, relative to this host page: the UI's own.
export * from "../_content/EvtaRel.UI/file-paste.js";
