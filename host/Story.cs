// The editor's part for the story: the BinaryUI view (the binary quiz) and the CoinUI view (the coin
// counter, left shown over the other views as the scene leaves it), each wired as the scene would
// wire it; and a host echo that prints each dialogue line once it is typed, with the answers a
// question offers.
using System.Reflection;
using System.Text.RegularExpressions;
using CUL.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Host.FrontEndUi;

namespace Host
{
    public static class Story
    {
        // Canvas/Navigation/BinaryUI: the question, the progress, the bit buttons Bit0 and Bit1, and
        // QuitButton (shown by the controller for rogue hacks only). Inactive until a quiz shows it.
        public static void BuildBinaryView(Transform nav)
        {
            GameObject view = Node("BinaryUI", nav, typeof(UIView));
            view.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.85f);
            var quiz = view.AddComponent<BinaryUIController>();
            quiz.question = Label("Question", view.transform, "");
            quiz.progress = Label("Progress", view.transform, "");
            GameObject flash = Node("WrongFlash", view.transform, typeof(Image));
            flash.GetComponent<Image>().color = Color.clear;
            quiz.wrongFeedback = flash.AddComponent<FeedbackPulse>();
            quiz.wrongFeedback.affectImage = true;
            quiz.wrongFeedback.targetColour = new Color(1f, 0f, 0f, 0.5f);
            Button<int>("Bit0", view.transform, "0", quiz.Answer, 0);
            Button<int>("Bit1", view.transform, "1", quiz.Answer, 1);
            quiz.quitButton = Button("QuitButton", view.transform, "Leave", quiz.Leave).gameObject;
            view.SetActive(false);
        }

        // Canvas/Navigation/CoinUI: the counter (Coins) in a spacer that grows to slide it in, with
        // its particle bursts. Active from the start, so it hears every new coin total; a persistent
        // view of the navigation.
        public static void BuildCoinView(Transform nav)
        {
            GameObject view = Node("CoinUI", nav, typeof(UIView), typeof(CanvasGroup));
            var coins = view.AddComponent<CoinUIController>();
            coins.mainCanvas = view.GetComponent<CanvasGroup>();
            coins.spacerLE = Node("Spacer", view.transform).AddComponent<LayoutElement>();
            coins.spacerSizeInGame = new Vector2(200f, 80f);
            coins.spacerSizeGalaxyUI = new Vector2(240f, 96f);
            coins.quickCountCurve = Curve(0f, 0f, 0.2f, 0.8f, 1f, 1f);
            coins.coinText = Label("Coins", view.transform, "0");
            coins.coinText.gameObject.AddComponent<Shadow>();
            coins.shockwave = Node("Shockwave", view.transform).AddComponent<ParticleSystem>();
            coins.glints = Node("Glints", view.transform).AddComponent<ParticleSystem>();
            coins.particleSpawnCurve = Curve(0f, 0f, 1f, 1f);
            coins.coin = "Coin";
            nav.GetComponent<UINavigationController>().persistentViews.Add(view.name);
        }
    }

    // Host plumbing on the DialogueBox: logs "Mother: <line>" when a line has been typed (or its
    // typing cut short by a tap), and the two answers when a question's buttons appear.
    public class DialogueEcho : MonoBehaviour
    {
        static readonly FieldInfo speaker = typeof(DialogueBox).GetField("currentActor", BindingFlags.Instance | BindingFlags.NonPublic);
        Typer typer;
        GameObject button1, button2;
        bool typing, asking;

        void Awake()
        {
            typer = transform.Find("Text").GetComponent<Typer>();
            button1 = transform.Find("Button1").gameObject;
            button2 = transform.Find("Button2").gameObject;
        }

        void LateUpdate()
        {
            if (typing && !typer.active)
                Debug.Log(speaker.GetValue(GetComponent<DialogueBox>()) + ": " + Plain(typer.GetText()));
            typing = typer.active;
            if (button1.activeSelf && !asking)
                Debug.Log("Answers: Button1 = " + Label(button1) + ", Button2 = " + Label(button2));
            asking = button1.activeSelf;
        }

        static string Label(GameObject button) => button.transform.Find("Text").GetComponent<Text>().text;

        static string Plain(string s) => Regex.Replace(s, "<[^>]*>", "").Replace("▒", "");
    }
}
