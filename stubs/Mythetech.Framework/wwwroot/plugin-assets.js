// Stand-in for the maker's Mythetech.Framework: adds a plugin stylesheet or script to the page once.
export function addAsset(url) {
    if (document.querySelector(`[data-plugin-asset="${url}"]`)) return;
    const css = url.endsWith('.css');
    const el = document.createElement(css ? 'link' : 'script');
    if (css) { el.rel = 'stylesheet'; el.href = url; } else { el.src = url; }
    el.dataset.pluginAsset = url;
    document.head.appendChild(el);
}
