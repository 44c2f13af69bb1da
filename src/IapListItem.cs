/*
 * Shows one in-app product as a list row: title, description, price, the cash or race-token amount
 * it grants, and either buy or owned controls. SetProduct and purchase events both lead to
 * Refresh, which rewrites every assigned label from the product held. While enabled, the row
 * listens for purchases so that buying its own product switches it to the owned state. TryPurchase
 * forwards a buy request for the held product.
 */
using UnityEngine;
using UnityEngine.UI;



public class IapListItem : ScrollListItem
{
    public TypogenicText titleLabel;
    public TypogenicText descLabel;
    [SerializeField]
    private TypogenicText _virtualCashLabel;
    [SerializeField]
    private TypogenicText _raceTokensLabel;
    public TypogenicText costLabel;
    public GameObject buyControls;
    public GameObject ownedControls;

    [SerializeField]
    private MeshFilter _meshFilter;
    private MeshRenderer _meshRenderer;

    private MaterialPropertyBlock _matPropBlock;

    private InAppProduct _product;

    void OnEnable()
    {
        // Refresh runs before the subscription; with no product set yet, it returns at once.
        Refresh();

        InAppPurchaseManager.sigOnProductPurchased += OnProductPurchased;
    }

    void OnDisable()
    {
        InAppPurchaseManager.sigOnProductPurchased -= OnProductPurchased;
    }

    private void InitProperties()
    {
        if (_matPropBlock == null)
        {
            _matPropBlock = new MaterialPropertyBlock();
        }

        // The renderer is taken from the object of the assigned mesh filter, and only once.
        if (_meshFilter != null && _meshRenderer == null)
        {
            _meshRenderer = _meshFilter.GetComponent<MeshRenderer>();
        }
    }

    public void SetProduct(InAppProduct product)
    {
        // Setting the product already held does nothing.
        if (_product == product)
        {
            return;
        }

        _product = product;
        Refresh();
    }

    private void OnProductPurchased(InAppProduct product)
    {
        // Purchases of other products are ignored.
        if (_product == product)
        {
            Refresh();
        }
    }

    private void Refresh()
    {
        // With no product, the labels keep whatever they last showed.
        if (_product == null)
        {
            return;
        }

        InitProperties();

        if (titleLabel != null)
        {
            titleLabel.Text = _product.TitleId;
        }

        if (descLabel != null)
        {
            descLabel.Text = _product.DescId;
        }

        if (_virtualCashLabel != null)
        {
            // An amount label is shown only when the unit matches and the amount is non-zero; a
            // race-token product hides the cash label and shows the token label.
            if (_product.Units == "UNIT_CASH" && _product.Amount != 0)
            {
                _virtualCashLabel.Text = StatsManager.Instance.FormatUnitValue("UNIT_CASH", _product.Amount);
                _virtualCashLabel.gameObject.SetActive(true);
            }
            else
            {
                _virtualCashLabel.gameObject.SetActive(false);
            }
        }

        if (_raceTokensLabel != null)
        {
            if (_product.Units == "UNIT_RACE_TOKENS" && _product.Amount != 0)
            {
                _raceTokensLabel.Text = StatsManager.Instance.FormatUnitValue("UNIT_RACE_TOKENS", _product.Amount);
                _raceTokensLabel.gameObject.SetActive(true);
            }
            else
            {
                _raceTokensLabel.gameObject.SetActive(false);
            }
        }

        if (costLabel != null)
        {
            costLabel.Text = _product.LocalizedPrice;
        }

        bool isOwned = _product.IsOwned;
        if (buyControls != null)
        {
            // Ownership shows exactly one of the two control groups, when both are assigned.
            buyControls.SetActive(!isOwned);
        }
        if (ownedControls != null)
        {
            ownedControls.SetActive(isOwned);
        }
    }

    public void TryPurchase()
    {
        if (_product != null)
        {
            InAppPurchaseManager.Instance.TryPurchase(_product);
        }
    }
}
