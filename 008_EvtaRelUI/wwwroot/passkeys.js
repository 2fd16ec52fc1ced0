// What the browser can do for passkeys.
export function available() { return !!window.PublicKeyCredential; }
export async function boxAvailable() {
    return !!window.PublicKeyCredential?.isUserVerifyingPlatformAuthenticatorAvailable
        && await PublicKeyCredential.isUserVerifyingPlatformAuthenticatorAvailable();
}
export function browser() { return navigator.userAgent; }
// The browser's passkey prompts, from the service's options (JSON): made (create), used (get), or offered in the
// sign-in box's list (fromBox, until stopBox); the answer says how it ended and carries the credential as JSON.
let box = null;
async function ask(create, optionsJson, extra) {
    try {
        const o = JSON.parse(optionsJson), pk = o.publicKey ?? o;
        const cred = create
            ? await navigator.credentials.create({ publicKey: PublicKeyCredential.parseCreationOptionsFromJSON(pk) })
            : await navigator.credentials.get({ publicKey: PublicKeyCredential.parseRequestOptionsFromJSON(pk), ...extra });
        return cred ? { ending: 'done', json: JSON.stringify(cred.toJSON()) } : { ending: 'cancelled', json: null };
    } catch (e) {
        return { ending: e.name === 'NotAllowedError' || e.name === 'AbortError' ? 'cancelled' : e.name === 'InvalidStateError' ? 'exists' : 'failed', json: null };
    }
}
export function create(optionsJson) { return ask(true, optionsJson); }
export function get(optionsJson) { return ask(false, optionsJson); }
export function fromBox(optionsJson) { stopBox(); box = new AbortController(); return ask(false, optionsJson, { mediation: 'conditional', signal: box.signal }); }
export function stopBox() { box?.abort(); box = null; }
export const localStorage = window.localStorage;
