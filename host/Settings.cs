// The editor's part for settings and front-end aids: what the boot scene holds beside the views and
// the render rig that FrontEnd and Boot build — the back key on the Back buttons, the credits' links
// per platform, notch padding, a quality-dependent title effect, the camera shake and the F2
// screenshot.
using UnityEngine;
using StandIn;
using UnityEngine.UI;
using static Host.FrontEndUi;

namespace Host
{
    public static class Settings
    {
        // Links open nothing in the stand-in (Application.OpenURL reports them); no public address.
        public const string StoreUrlAndroid = "http://127.0.0.1/store/android";
        public const string StoreUrlIOS = "http://127.0.0.1/store/ios";
        public const string WebsiteUrl = "http://127.0.0.1/website";

        // navigation: Canvas/Navigation with the views; rig: the boot scene's RenderRigManager.
        public static void Build(Transform navigation, RenderRigManager rig)
        {
            Transform language = navigation.Find(GameManager.languageView);
            Transform title = navigation.Find(GameManager.titleView);
            Transform credits = navigation.Find(GameManager.creditsView);

            // Escape (the Android back key) presses these; the galaxy map reads Escape itself.
            language.Find("BackButton").gameObject.AddComponent<AndroidBackButtonListener>();
            language.Find("OKButton").gameObject.AddComponent<AndroidBackButtonListener>();
            credits.Find("BackButton").gameObject.AddComponent<AndroidBackButtonListener>();

            Transform links = Node("Links", credits).transform;
            Link("WebsiteButton", links, "Website", WebsiteUrl);
            OnlyOn(Link("StoreButtonAndroid", links, "Google Play", StoreUrlAndroid), android: true);
            OnlyOn(Link("StoreButtonIOS", links, "App Store", StoreUrlIOS), iOS: true);

            // The safe area for a notch: the views' parent, set up on the first render config.
            navigation.gameObject.AddComponent<ResizeUIForiPhoneX>();

            // Costly decoration on the title, kept from the High tier up.
            GameObject glow = Node("TitleGlow", title, typeof(ParticleSystem));
            Set(glow.AddComponent<QualityDependency>(), "m_minumumQualityRequirement", PlatformQualityLevel.High);

            rig.cameraShakes.Add(rig.chaseCamera.gameObject.AddComponent<CameraShake>());
            rig.gameObject.AddComponent<CaptureScreenshot>();
        }

        static GameObject Link(string name, Transform parent, string label, string url)
        {
            var go = Button(name, parent, label, null).gameObject;
            var link = go.AddComponent<OpenURL>();
            link.URL = url;
            go.GetComponent<Button>().onClick.AddPersistentListener(link.Open);
            return go;
        }

        // Shown only on the platforms named, hidden (SetActive) elsewhere and in the editor.
        static void OnlyOn(GameObject go, bool android = false, bool iOS = false)
        {
            var toggler = go.AddComponent<PlatformVisibilityToggler>();
            toggler.editor = toggler.mac = toggler.windows = false;
            toggler.android = android;
            toggler.iOS = iOS;
        }
    }
}
