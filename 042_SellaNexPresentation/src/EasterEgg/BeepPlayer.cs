/*
 * Plays short tunes through Console.Beep on a background thread, so the caller is not blocked for
 * the seconds each tune takes. Play passes a key string to one shared static BackgroundWorker. Its
 * DoWork handler hands the key to PlaySong, which picks one Play method by a case-insensitive
 * comparison. Each Play method is a fixed list of beeps: Console.Beep takes a frequency in hertz
 * and a duration in milliseconds and blocks for that long, and Thread.Sleep adds silences where a
 * rest is wanted. One tune is split into helper phrases that its top-level method calls in a fixed
 * order.
 */
using System.ComponentModel;
using System.Threading;
using System;
namespace SellaNex.Presentation.EasterEgg
{
    public class BeepPlayer
    {
        /// <summary>
        /// Returns at once, and the tune plays on the worker thread. The worker is created and its
        /// handlers subscribed only on the first call, so later calls reuse the same instance
        /// without adding duplicate handlers.
        /// </summary>
        public static void Play(string strSong)
        {
            if(s_refBackgroundWorkerForBeep == null)
            {
                s_refBackgroundWorkerForBeep = new BackgroundWorker();
                s_refBackgroundWorkerForBeep.DoWork += OnBackgroundWorkerDoWork;
                s_refBackgroundWorkerForBeep.RunWorkerCompleted += OnBackgroundWorkerRunWorkerCompleted;
            }

            // While a tune is still playing, a new request is dropped, not queued, because
            // RunWorkerAsync on a busy worker would throw. Two quick calls to Play therefore play
            // only the first tune.
            if (!s_refBackgroundWorkerForBeep.IsBusy)
                s_refBackgroundWorkerForBeep.RunWorkerAsync(strSong);
        }

        private static void OnBackgroundWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            string strSong = null;
            // An argument that is not a string leaves strSong null, which PlaySong treats like an
            // empty key and answers with its default tune.
            if(e.Argument != null && e.Argument is string)
                strSong = e.Argument as string;

            PlaySong(strSong);
        }

        private static void OnBackgroundWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        private static void PlaySong(string strSong)
        {
            // String.Compare with ignoreCase set to true matches keys in any case, so "IMPERIAL"
            // and "ImperialMarch" both select PlayImperialMarch. A null or empty key takes the
            // first branch, and any other unrecognised key plays nothing.
            if (string.IsNullOrEmpty(strSong) || String.Compare(strSong, "starwars", true) == 0)
                PlayStarWarsTheme();
            else if (String.Compare(strSong, "imperial", true) == 0 || String.Compare(strSong, "imperialmarch", true) == 0)
                PlayImperialMarch();
            else if (String.Compare(strSong, "happybirthday", true) == 0)
                PlayHappyBirthday();
            else if (String.Compare(strSong, "nokia", true) == 0)
                PlayNokia();
            else if (String.Compare(strSong, "maria", true) == 0)
                PlayMaria();
        }

        private static void PlayNokia()
        {
            // The thirteen beeps run back to back with no rests, so the tune lasts the sum of
            // their durations: six of 125 ms, six of 250 ms and one of 750 ms give 3000 ms.
            Console.Beep(1318, 125);
            Console.Beep(1175, 125);
            Console.Beep(740, 250);
            Console.Beep(831, 250);
            Console.Beep(1109, 125);
            Console.Beep(988, 125);
            Console.Beep(587, 250);
            Console.Beep(660, 250);
            Console.Beep(988, 125);
            Console.Beep(880, 125);
            Console.Beep(554, 250);
            Console.Beep(660, 250);
            Console.Beep(880, 750);
        }
        private static void PlayMaria()
        {
            // Ten beeps of 400 ms and three of 800 ms give a running time of 6400 ms, with no
            // pauses between beeps.
            Console.Beep(247, 400);
            Console.Beep(220, 400);
            Console.Beep(196, 400);
            Console.Beep(220, 400);
            Console.Beep(247, 400);
            Console.Beep(247, 400);
            Console.Beep(247, 800);
            Console.Beep(220, 400);
            Console.Beep(220, 400);
            Console.Beep(220, 800);
            Console.Beep(247, 400);
            Console.Beep(294, 400);
            Console.Beep(294, 800);
        }

        private static void PlayHappyBirthday()
        {
            // Frequencies in hertz for Console.Beep; Cp is exactly twice C.
            int C = 264;
            int D = 297;
            int E = 330;
            int F = 352;
            int G = 396;
            int A = 440;
            int Bb = 466;
            int Cp = 528;


            // Durations in milliseconds that halve at each step, so one RONDE equals two BLANCHE,
            // four NOIRE or eight CROCHE.
            int RONDE = 1000;
            int BLANCHE = 500;
            int NOIRE = 250;
            int CROCHE = 125;

            // Consecutive Console.Beep calls otherwise run straight into each other, so each
            // Thread.Sleep after a beep inserts a silence. The final beep has no rest after it.
            Console.Beep(C, CROCHE);
            System.Threading.Thread.Sleep(NOIRE);
            Console.Beep(C, CROCHE);
            System.Threading.Thread.Sleep(CROCHE);
            Console.Beep(D, BLANCHE);
            System.Threading.Thread.Sleep(CROCHE);
            Console.Beep(C, BLANCHE);
            System.Threading.Thread.Sleep(CROCHE);
            Console.Beep(F, BLANCHE);
            System.Threading.Thread.Sleep(CROCHE);
            Console.Beep(E, RONDE);
            System.Threading.Thread.Sleep(NOIRE);
            Console.Beep(C, CROCHE);
            System.Threading.Thread.Sleep(NOIRE);
            Console.Beep(C, CROCHE);
            System.Threading.Thread.Sleep(CROCHE);
            Console.Beep(D, BLANCHE);
            System.Threading.Thread.Sleep(CROCHE);
            Console.Beep(C, BLANCHE);
            System.Threading.Thread.Sleep(CROCHE);
            Console.Beep(G, BLANCHE);
            System.Threading.Thread.Sleep(CROCHE);
            Console.Beep(F, RONDE);
            System.Threading.Thread.Sleep(NOIRE);
            Console.Beep(C, CROCHE);
            System.Threading.Thread.Sleep(NOIRE);
            Console.Beep(C, CROCHE);
            System.Threading.Thread.Sleep(CROCHE);
            Console.Beep(Cp, BLANCHE);
            System.Threading.Thread.Sleep(CROCHE);
            Console.Beep(A, BLANCHE);
            System.Threading.Thread.Sleep(CROCHE);
            Console.Beep(F, NOIRE);
            System.Threading.Thread.Sleep(CROCHE);
            Console.Beep(F, CROCHE);
            System.Threading.Thread.Sleep(CROCHE);
            Console.Beep(E, BLANCHE);
            System.Threading.Thread.Sleep(CROCHE);
            Console.Beep(D, RONDE);
            System.Threading.Thread.Sleep(NOIRE);
            Console.Beep(Bb, CROCHE);
            System.Threading.Thread.Sleep(NOIRE);
            Console.Beep(Bb, CROCHE);
            System.Threading.Thread.Sleep(CROCHE);
            Console.Beep(A, BLANCHE);
            System.Threading.Thread.Sleep(CROCHE);
            Console.Beep(F, BLANCHE);
            System.Threading.Thread.Sleep(CROCHE);
            Console.Beep(G, BLANCHE);
            System.Threading.Thread.Sleep(CROCHE);
            Console.Beep(F, RONDE);
        }

        //starwars
        static void rerere(int d)
        {
            // Plays the same frequency three times for d milliseconds each, so with d = 200 the
            // group lasts 600 ms.
            for (int i = 0; i < 3; i++) Console.Beep(523, d);
        }
        static void dosila(int d)
        {
            // Three falling frequencies at d ms each. dosido differs only in going back to the
            // first frequency at the end.
            Console.Beep(1046, d); Console.Beep(987, d); Console.Beep(880, d);
        }
        static void dosido(int d)
        {
            Console.Beep(1046, d); Console.Beep(987, d); Console.Beep(1046, d);
        } //fine dosido

        //partI
        static void partI_starwars()
        {                //anacrusi
            // With every helper given 200 ms, this phrase lasts 9600 ms: four helper groups of 600
            // ms each plus long beeps totalling 7200 ms.
            rerere(200);
            Console.Beep(783, 1200); Console.Beep(1174, 1200); //tara ti ta
            dosila(200);
            Console.Beep(1567, 1200); Console.Beep(1174, 600); //tararatam
            dosila(200);
            Console.Beep(1567, 1200); Console.Beep(1174, 600); //dosila
            dosido(200);
            Console.Beep(880, 1200);
        } //fine partI_starwars()

        //partII

        static void reremimi()
        {
            // Opening figure that partII_starwars plays before each phrase; its four beeps last
            // 1800 ms in total.
            Console.Beep(523, 400); Console.Beep(523, 200); Console.Beep(659, 900); Console.Beep(659, 300);
        }
        static void frase000()
        {
            Console.Beep(1046, 300); Console.Beep(987, 300); Console.Beep(880, 300); Console.Beep(783, 300);
            Console.Beep(783, 300); Console.Beep(880, 150);
            Console.Beep(987, 150); Console.Beep(880, 300); Console.Beep(659, 300); Console.Beep(733, 600);
        }
        static void frase001()
        {
            // Opens with the same four beeps as frase000 but ends on a different cadence.
            Console.Beep(1046, 300); Console.Beep(987, 300); Console.Beep(880, 300); Console.Beep(783, 300);
            Console.Beep(1174, 900); Console.Beep(880, 300); Console.Beep(880, 600);
        }
        static void frase002()
        {
            Console.Beep(1174, 400); Console.Beep(1174, 200); Console.Beep(1567, 400); Console.Beep(1396, 200);
            Console.Beep(1244, 400); Console.Beep(1174, 200); Console.Beep(1046, 400); Console.Beep(923, 200);
            Console.Beep(880, 400); Console.Beep(783, 200); Console.Beep(1174, 600);
            // Three short repeats of one frequency, then the same frequency held for 600 ms.
            for (int i = 0; i < 3; i++) Console.Beep(880, 200);
            Console.Beep(880, 600);
        }

        static void partII_starwars()
        {
            // Three cycles of the opening figure followed by a phrase; only the last cycle appends
            // frase002 after frase000.
            reremimi();
            frase000();

            reremimi();
            frase001();

            reremimi();
            frase000();
            frase002();
        } //fine partII_starwars()
        //fine

        static void final()
        {
            // Two groups of three 200 ms beeps, each followed by one beep held for 1800 ms. The
            // second group uses a lower frequency.
            for (int i = 0; i < 3; i++) Console.Beep(1174, 200);
            Console.Beep(1567, 1800);
            for (int i = 0; i < 3; i++) Console.Beep(783, 200);
            Console.Beep(783, 1800);
        } //fine final()

        private static void PlayStarWarsTheme()
        {
            // Playing order: the first part twice, the second part once, the first part twice
            // more, then the closing figure. Every helper blocks, so the whole sequence occupies
            // the worker thread for its full length.
            for (int i = 0; i < 2; i++)
                partI_starwars();

            partII_starwars();

            for (int i = 0; i < 2; i++)
                partI_starwars();

            final();
        }

        private static void PlayImperialMarch()
        {
            // Local frequencies in hertz under the names used below; most are reused several
            // times.
            int RE = 261;
            int SOL = 349;
            int SIb = 415;
            int LA = 440;
            int LAb = 455;
            int LAbp = 466;
            int DOp = 523;
            int DO = 554;
            int REp = 587;
            int MIbp = 622;
            int MIp = 659;
            int FAp = 698;
            int FAbp = 740;
            int SOLp = 784;
            int LAp = 830;
            int SIp = 880;

            Console.Beep(LA, 500);
            Console.Beep(LA, 500);
            Console.Beep(LA, 500);
            Console.Beep(SOL, 350);
            Console.Beep(DOp, 150);
            Console.Beep(LA, 500);
            Console.Beep(SOL, 350);
            Console.Beep(DOp, 150);
            Console.Beep(LA, 1000);
            Console.Beep(MIp, 500);
            Console.Beep(MIp, 500);
            Console.Beep(MIp, 500);
            Console.Beep(FAp, 350);
            Console.Beep(DOp, 150);
            Console.Beep(SIb, 500);
            Console.Beep(SOL, 350);
            Console.Beep(DOp, 150);
            Console.Beep(LA, 1000);
            // The run of beeps starting here, including its two 250 ms rests, is repeated
            // unchanged further down. Only the eight beeps that follow each copy differ.
            Console.Beep(SIp, 500);
            Console.Beep(LA, 350);
            Console.Beep(LA, 150);
            Console.Beep(SIp, 500);
            Console.Beep(LAp, 250);
            Console.Beep(SOLp, 250);
            Console.Beep(FAbp, 125);
            Console.Beep(FAp, 125);
            Console.Beep(FAbp, 250);
            // Thread.Sleep gives a 250 ms rest; this tune has four of them.
            Thread.Sleep(250);
            Console.Beep(LAb, 250);
            Console.Beep(MIbp, 500);
            Console.Beep(REp, 250);
            Console.Beep(DO, 250);
            Console.Beep(DOp, 125);
            Console.Beep(LAbp, 125);
            Console.Beep(DOp, 250);
            Thread.Sleep(250);
            Console.Beep(SOL, 125);
            Console.Beep(SIb, 500);
            Console.Beep(SOL, 375);
            Console.Beep(LA, 125);
            Console.Beep(DOp, 500);
            Console.Beep(LA, 375);
            Console.Beep(DOp, 125);
            Console.Beep(MIp, 1000);
            Console.Beep(SIp, 500);
            Console.Beep(LA, 350);
            Console.Beep(LA, 150);
            Console.Beep(SIp, 500);
            Console.Beep(LAp, 250);
            Console.Beep(SOLp, 250);
            Console.Beep(FAbp, 125);
            Console.Beep(FAp, 125);
            Console.Beep(FAbp, 250);
            Thread.Sleep(250);
            Console.Beep(LAb, 250);
            Console.Beep(MIbp, 500);
            Console.Beep(REp, 250);
            Console.Beep(DO, 250);
            Console.Beep(DOp, 125);
            Console.Beep(LAbp, 125);
            Console.Beep(DOp, 250);
            Thread.Sleep(250);
            Console.Beep(SOL, 250);
            Console.Beep(SIb, 500);
            Console.Beep(SOL, 375);
            Console.Beep(DOp, 125);
            Console.Beep(LA, 500);
            Console.Beep(SOL, 375);
            Console.Beep(RE, 125);
            Console.Beep(LA, 1000);
        }

        /// <summary>
        /// Shared by every call to Play. It is null until the first call, then kept and reused,
        /// since nothing in the class resets it.
        /// </summary>
        static BackgroundWorker s_refBackgroundWorkerForBeep;
    }
}
