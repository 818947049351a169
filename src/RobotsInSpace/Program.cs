namespace RobotsInSpace
{
#if WINDOWS || XBOX
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            if(args.Length == 0)
                args = new string[] { "1100", "1102", "1101", "localhost:1234", "off", "TEAM_PASSWORD"};

            bool draw = true;
            if (args.Length > 4)
            {
                if (args[4] == "off")
                    draw = false;
            }
            string teamPW = "[DEFAULT_TEAM_PASSWORD]";
            if (args.Length > 5)
                teamPW = args[5];

            int delay = 0;
            if(args.Length > 6)
                delay = int.Parse(args[6]);

            var port1 = int.Parse(args[0]);
            var port2 = int.Parse(args[1]);
            var port3 = int.Parse(args[2]);
            var server = args[3];
            using (var game = new Game1(port1, port2, port3, server, teamPW, draw, delay))
                game.Run();
        }
    }
#endif
}
