using EvdaFen;
using SellaZo.Services;

/// <summary>
/// The game controller's services. The start screen hands over the user data, the bundle update
/// service and the contest service; Init makes the others on the user data, in the order they
/// need each other, and then the controller counts as initialised. The main menu and the status
/// bar register themselves.
/// </summary>
public partial class GameController
{
    public AssetSolvavoService AssetSolvavoService;
    public OrthographicCameraSetup OrthographicCameraSetup;

    public UserDataService UserDataService { get; set; }
    public OmgBundleUpdateService OmgBundleUpdateService { get; set; }
    public ContestService ContestService { get; set; }
    public MainMenuViewModel MainMenuViewModel { get; set; }
    public StatusBarViewModel StatusBarViewModel { get; set; }

    public QuestService QuestService { get; private set; }
    public FurnitureService FurnitureService { get; private set; }
    public CharacterService CharacterService { get; private set; }
    public MysteryService MysteryService { get; private set; }
    public SpecialDealService SpecialDealService { get; private set; }
    public ContestRequirementService ContestRequirementService { get; private set; }
    public WallpaperService WallpaperService { get; private set; }
    public CloseUpCameraService CloseUpCameraService { get; private set; }
    public SettingService SettingService { get; private set; }
    public OmgGooglePlayGameServices OmgGooglePlayGameServices { get; private set; }

    public void Init(UserDataService userDataService)
    {
        UserDataService = userDataService;
        QuestService = new QuestService(userDataService);
        FurnitureService = new FurnitureService(userDataService);
        CharacterService = new CharacterService(userDataService, AssetSolvavoService);
        if (ContestService == null)
            ContestService = new ContestService(userDataService);
        ContestRequirementService = new ContestRequirementService(userDataService, this);
        MysteryService = new MysteryService(userDataService);
        SpecialDealService = new SpecialDealService(userDataService, QuestService);
        WallpaperService = new WallpaperService(userDataService);
        CloseUpCameraService = new CloseUpCameraService(userDataService, AssetSolvavoService);
        SettingService = new SettingService(userDataService);
        OmgGooglePlayGameServices = new OmgGooglePlayGameServices(userDataService, QuestService);
        Inited = true;
    }
}
