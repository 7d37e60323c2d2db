// Reports navigator.onLine and the browser's online and offline events to ConnectivityService.
export function register(service) {
    window.addEventListener('online', () => service.invokeMethodAsync('OnStatusChanged', true));
    window.addEventListener('offline', () => service.invokeMethodAsync('OnStatusChanged', false));
    return navigator.onLine;
}
