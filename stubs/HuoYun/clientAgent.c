/* clientAgent.c: stand-in for clientAgent_DraftPreprocess.exe, the agent of the HuoYun
 * translation-memory client (火云译客) that keeps the local memory in step with HuoYun's
 * servers, written for this project. THuoYunManager starts it as
 * `clientAgent_DraftPreprocess.exe -p <data dir>`; the stand-in memory in MatchDll.c is local
 * and always in step, so there is nothing to sync and the agent exits at once. */
int main(void) { return 0; }
