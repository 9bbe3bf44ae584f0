/*
 * Registers the statistics extender, which depends on nothing and publishes IStatistics. Init
 * creates and publishes the Statistics object, and ShutDown revokes it and unhooks its mouse.
 * MemoryInfo holds one memory snapshot and formats it as a row under its own Header.
 */
namespace Braveren.AppFramework
{
    public class StatisticsRegistration : Braveren.AppFramework.ExtenderRegistration
    {
        private static string[] dependon = new string[0];
        private static string[] publish = { "IStatistics" };
        private static Statistics m_Statistics;

        public static bool bCustomerReleaseBuild;
    
        public override Error GetDependencies(out string[] depending, out string[] publishing)
        {
            depending = dependon;
            publishing = publish;
            return Error.OK;
        }

        public override Error Init()
        {
            m_Statistics = new Statistics();
            PublicInterface.Publish<Braveren.AppFramework.IStatistics>(m_Statistics);
            // The static flag is copied at Init, so later changes reach only code that reads the
            // static, such as GBMess.Print.
            m_Statistics.bCustomerReleaseBuild = bCustomerReleaseBuild;
            return Error.OK;

        }

        public override Error ShutDown()
        {
            PublicInterface.Revoke<Braveren.AppFramework.IStatistics>(m_Statistics);
            m_Statistics.UnhookMouse();
            return Error.OK;
        }


    }

    public class MemoryInfo
    {
        public ulong virtFreeBlocks;
        public ulong virtLargestBlock;
        public ulong virtTotalFree;
        public ulong virtCommit;
        /// <summary>
        /// Holds one count per size column of the header, from &gt;1kB to &gt;100MB.
        /// </summary>
        public uint[] virtHistogram = new uint[6];

        public long managedUsed;
        public ulong totalUsed;

        public string Header = " ---- TASK MGR ---- | ------------------------------- VIRTUAL MEMORY -------------------------------\r\n"
                             + "managed   private   |   commit    free    largest  average   >1kB  >10kB >100kB   >1MB  >10MB >100MB";

        public override string ToString()
        {
            // A zero block count is replaced by 1 so the average column never divides by zero. For
            // example, 512 MB free in 4 blocks shows 131072 kB.
            ulong blocks = virtFreeBlocks == 0 ? 1 : virtFreeBlocks;
            // Placeholders are numbered in argument order but placed in header order: managed,
            // private, commit, free, largest, average, then the six histogram counts.
            return string.Format("{10,4} MB   {11,4} MB   |  {9,4} MB  {8,4} MB   {6,4} MB  {7,4} kB   {0,4}   {1,4}   {2,4}   {3,4}   {4,4}   {5,4} ",
                                 virtHistogram[0], virtHistogram[1], virtHistogram[2], virtHistogram[3], virtHistogram[4], virtHistogram[5],
                                 virtLargestBlock / 1024 / 1024, virtTotalFree / blocks / 1024, virtTotalFree / 1024/ 1024,
                                 virtCommit / 1024 / 1024, managedUsed / 1024 / 1024, totalUsed / 1024 / 1024);
        }
    }


}
