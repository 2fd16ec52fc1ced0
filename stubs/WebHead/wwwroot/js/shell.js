// Part of the web head stand-in (stubs/WebHead): the host page's shell script, the sidebar's scroll watch.
export { rail } from '/_content/EvtaRel.UI/shell.js';
