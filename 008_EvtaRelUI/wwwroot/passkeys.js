// What the browser can do for passkeys.
export function available() { return !!window.PublicKeyCredential; }
export async function boxAvailable() {
    return !!window.PublicKeyCredential?.isUserVerifyingPlatformAuthenticatorAvailable
        && await PublicKeyCredential.isUserVerifyingPlatformAuthenticatorAvailable();
}
export function browser() { return navigator.userAgent; }
export function stopBox() { }
export const localStorage = window.localStorage;
